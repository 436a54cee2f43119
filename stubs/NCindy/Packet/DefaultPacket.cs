// Stand-in for NCindy.Packet.DefaultPacket of the NCindy network library: a packet whose content
// is the given bytes.
using NCindy.Buffer;
using NCindy.Session.AIO;

namespace NCindy.Packet
{
    public class DefaultPacket : IPacket
    {
        private readonly ByteBuffer content;

        public DefaultPacket(byte[] data)
        {
            content = new ByteBuffer(data);
        }

        public ByteBuffer Content
        {
            get { return content; }
        }
    }
}
