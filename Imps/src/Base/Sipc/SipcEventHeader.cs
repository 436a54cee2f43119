/*
 * Event header named "N", relying entirely on the base SipcHeader parsing and formatting.
 */
namespace Imps.Base.Sipc
{
    public class SipcEventHeader : SipcHeader
    {
        public SipcEventHeader()
            : base("N")
        {
        }

        public SipcEventHeader(string value)
            : base("N", value)
        {
        }
    }
}
