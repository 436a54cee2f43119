/*
 * Date header named "D", stored and parsed by the base SipcHeader without extra handling.
 */
namespace Imps.Base.Sipc
{
    public class SipcDateHeader : SipcHeader
    {
        public SipcDateHeader()
            : base("D")
        {
        }

        public SipcDateHeader(string value)
            : base("D", value)
        {
        }
    }
}
