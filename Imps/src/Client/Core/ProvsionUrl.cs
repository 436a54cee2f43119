/*
 * Holds the ten endpoint addresses used during provisioning as plain strings, each exposed through
 * a property with the same stem. All start as empty strings and are filled by whoever configures
 * the session; nothing here checks that a value is a well-formed address.
 */
namespace Imps.Client.Core
{
    public class ProvsionUrl
    {
        /// <summary>
        /// Empty rather than null, so a property read before configuration returns ""; the setters
        /// do accept null, which would then be returned instead.
        /// </summary>
        private string _UriGetSysCfg = string.Empty;
        private string _UriGetPic = string.Empty;
        private string _UriGetSms = string.Empty;
        private string _UriSsiLogin = string.Empty;
        private string _UriSetProfile = string.Empty;
        private string _UriGetProfile = string.Empty;
        private string _UriSubSvc = string.Empty;
        private string _UriGetGeneralInfo = string.Empty;
        private string _UriGetProtrait = string.Empty;
        private string _UriSetProtrait = string.Empty;

        public string UriGetPic
        {
            get { return _UriGetPic; }
            set { _UriGetPic = value; }
        }
        public string UriGetSms
        {
            get { return _UriGetSms; }
            set { _UriGetSms = value; }
        }
        public string UriGetSysCfg
        {
            get { return _UriGetSysCfg; }
            set { _UriGetSysCfg = value; }
        }
        public string UriSubSvc
        {
            get { return _UriSubSvc; }
            set { _UriSubSvc = value; }
        }
        public string UriSsiLogin
        {
            get { return _UriSsiLogin; }
            set { _UriSsiLogin = value; }
        }
        public string UriSetProfile
        {
            get { return _UriSetProfile; }
            set { _UriSetProfile = value; }
        }
        public string UriGetGeneralInfo
        {
            get { return _UriGetGeneralInfo; }
            set { _UriGetGeneralInfo = value; }
        }
        public string UriGetProfile
        {
            get { return _UriGetProfile; }
            set { _UriGetProfile = value; }
        }
        /// <summary>
        /// Both portrait properties keep the Protrait spelling of their fields, so any lookup by
        /// name must use that spelling.
        /// </summary>
        public string UriGetProtrait
        {
            get { return _UriGetProtrait; }
            set { _UriGetProtrait = value; }
        }

        public string UriSetProtrait
        {
            get { return _UriSetProtrait; }
            set { _UriSetProtrait = value; }
        }
    }
}
