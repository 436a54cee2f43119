/*
 * Base for SOCKS messages. It carries the protocol version, which is set only through the
 * constructor and defaults to Socks4, and requires each subclass to serialize itself to bytes
 * through ToBinary.
 */
namespace Imps.Client.CommLayer.SocksSipConnection
{
    /// <summary>
    /// 描述 socks 协议的数据
    /// </summary>
    abstract class SocksMessage
    {
        SocksVer _ver = SocksVer.Socks4;
        public SocksVer Ver
        {
            get { return this._ver; }
            private set { this._ver = value; }
        }

        public SocksMessage()
        {
        }

        public SocksMessage(SocksVer ver)
        {
            this.Ver = ver;
        }

        public override string ToString()
        {
            return "Ver:" + this.Ver.ToString();
        }

        public abstract byte[] ToBinary();
    }

}
