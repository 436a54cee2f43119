/*
 * Content type header named "C"; its value and ';' parameters use the base SipcHeader parsing.
 */
namespace Imps.Base.Sipc
{
    public class SipcContentTypeHeader : SipcHeader
    {
        public SipcContentTypeHeader()
            : base("C")
        {
        }

        public SipcContentTypeHeader(string type)
            : base("C", type)
        {
        }
    }
}
