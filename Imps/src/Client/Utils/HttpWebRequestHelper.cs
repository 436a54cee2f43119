using System.Text;
using System.Web;

namespace Imps.Client.Utils
{
    /// <summary>
    /// Helpers for building HTTP requests.
    /// </summary>
    public static class HttpWebRequestHelper
    {
        /// <summary>
        /// URL-encodes the value as UTF-8 for a query string or form field; null gives an empty
        /// string.
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return HttpUtility.UrlEncode(value, Encoding.UTF8);
        }
    }
}
