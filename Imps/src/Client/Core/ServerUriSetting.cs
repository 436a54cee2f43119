/*
 * Gives a read-only view of server addresses and capabilities, with each getter fetching a fixed
 * key from the SystemSetting passed in. Nothing is cached, so each read reflects SystemSetting's
 * current contents. ToString writes part of these keys back out as a servers element, using the
 * same key strings as element names and taking the version attribute from SystemSetting's
 * SvrUriVerion.
 */
using System.Text;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    /// <summary>
    /// Inherits PropertyDictionary, but none of its getters use its own dictionary.
    /// </summary>
    public class ServerUriSetting : PropertyDictionary
    {
        /// <summary>
        /// This is the source for every getter. The constructor does not check it, so a null here
        /// fails with NullReferenceException on the first property read.
        /// </summary>
        private SystemSetting _systemSetting;

        internal ServerUriSetting(SystemSetting sysSetting)
        {
            _systemSetting = sysSetting;
        }

        public bool MatchingEnabled
        {
            // Derived rather than stored: true exactly when matching-portal is neither null nor
            // empty. For example, an empty string gives false.
            get { return !string.IsNullOrEmpty(this.MatchingPortal); }
        }

        public string ServerCaps
        {
            get { return _systemSetting.GetPropertyValue<string>("server-caps"); }
        }

        public string ServerVersion
        {
            get { return _systemSetting.GetPropertyValue<string>("server-version"); }
        }

        public string MatchingPortal
        {
            get { return _systemSetting.GetPropertyValue<string>("matching-portal"); }
        }

        public string GroupCategory
        {
            get { return _systemSetting.GetPropertyValue<string>("group-category"); }
        }

        public string GroupWebsite
        {
            get { return _systemSetting.GetPropertyValue<string>("group-website"); }
        }

        public string CrbtPortal
        {
            get { return _systemSetting.GetPropertyValue<string>("crbt-portal"); }
        }

        #region 安全

        public string UriStun
        {
            // Returns the stun-urls value as stored, without splitting it into separate addresses.
            get { return  _systemSetting.GetPropertyValue<string>("stun-urls"); }
        }

        public string EmailAdapter
        {
            get { return _systemSetting.GetPropertyValue<string>("email-adapter"); }
        }

        #endregion

        #region 标准Http连接

        public string UriGetSystemStatus
        {
            get { return _systemSetting.GetPropertyValue<string>("get-system-status"); }
        }

        public string UriGetPicCode
        {
            get { return _systemSetting.GetPropertyValue<string>("get-pic-code"); }
        }


        public string UriGetAD
        {
            get { return _systemSetting.GetPropertyValue<string>("get-ad"); }
        }

        public string SipcProxy
        {
            // Both proxy keys are read independently; ToString writes only the plain sipc-proxy.
            get { return _systemSetting.GetPropertyValue<string>("sipc-proxy"); }
        }

        public string SipcSslProxy
        {
            get { return _systemSetting.GetPropertyValue<string>("sipc-ssl-proxy"); }
        }

        public string UriHttpTunnel
        {
            get { return _systemSetting.GetPropertyValue<string>("http-tunnel"); }
        }

        public string UriJ2meAdapter
        {
            get { return _systemSetting.GetPropertyValue<string>("j2me-adapter"); }
        }

        public string UriPortal
        {
            get { return _systemSetting.GetPropertyValue<string>("portal"); }
        }

        public string UriGet
        {
            get { return _systemSetting.GetPropertyValue<string>("get-uri"); }
        }

        public string UriApplySubSvc
        {
            get { return _systemSetting.GetPropertyValue<string>("apply-sub-service"); }
        }

        public string UriSubSvc
        {
            get { return _systemSetting.GetPropertyValue<string>("sub-service"); }
        }

        public string UriSsiAppSignIn
        {
            get { return _systemSetting.GetPropertyValue<string>("ssi-app-sign-in"); }
        }

        public string UriSsiAppSignOut
        {
            get { return _systemSetting.GetPropertyValue<string>("ssi-app-sign-out"); }
        }

        /// <summary>
        /// 初始化身份信息
        /// </summary>
        public string UriInitProfile
        {
            get { return _systemSetting.GetPropertyValue<string>("set-personal-info"); }
        } 
        public string UriGetGeneralInfo
        {
            get { return _systemSetting.GetPropertyValue<string>("get-general-info"); }
        }

        public string UriGetPersonalInfo
        {
            get { return _systemSetting.GetPropertyValue<string>("get-personal-info"); }
        }

        public string UriGetPersonalExInfo
        {
            get { return _systemSetting.GetPropertyValue<string>("get-personal-ext-info"); }
        }

        public string UriCrbtCommonAccess
        {
            get { return _systemSetting.GetPropertyValue<string>("crbt-common-access"); }
        }

        public string UriSetToneInfo
        {
            get { return _systemSetting.GetPropertyValue<string>("set-tone-info"); }
        }

        public string UriGetSvcOrderStatus
        {
            get { return _systemSetting.GetPropertyValue<string>("get-svc-order-status"); }
        }
    
        public string UriModifyPassword
        {
            get { return _systemSetting.GetPropertyValue<string>("update-pwd"); }
        }

        public string UriGetTabInfo
        {
            get { return _systemSetting.GetPropertyValue<string>("get-tab-info"); }
        }



        #endregion

        /// <summary>
        /// Writes 21 elements in a fixed order. Nine keys read by getters are left out:
        /// sipc-ssl-proxy, get-ad, set-personal-info, get-personal-info, get-personal-ext-info,
        /// crbt-common-access, set-tone-info, update-pwd and get-tab-info. string.Format renders a
        /// null value as empty text, so a missing key becomes an empty element such as
        /// &lt;portal&gt;&lt;/portal&gt;.
        /// </summary>
        public override string ToString()
        {
            StringBuilder xml = new StringBuilder();
            // The version attribute comes from SystemSetting.SvrUriVerion, not from the
            // server-version key written just below.
            xml.Append(string.Format("<servers version=\"{0}\">", _systemSetting.SvrUriVerion));

            xml.Append(string.Format("<{0}>{1}</{0}>", "server-caps", this.ServerCaps));
            xml.Append(string.Format("<{0}>{1}</{0}>", "server-version", this.ServerVersion));

            xml.Append(string.Format("<sipc-proxy>{0}</sipc-proxy>", this.SipcProxy));
            xml.Append(string.Format("<http-tunnel>{0}</http-tunnel>", this.UriHttpTunnel));

            #region 标准Http连接
            // The tag names are written literally here, and each must stay equal to the key its
            // getter reads.
            xml.Append(string.Format("<get-pic-code>{0}</get-pic-code>", this.UriGetPicCode));
            xml.Append(string.Format("<get-system-status>{0}</get-system-status>", this.UriGetSystemStatus));
            xml.Append(string.Format("<j2me-adapter>{0}</j2me-adapter>", this.UriJ2meAdapter));
            xml.Append(string.Format("<portal>{0}</portal>", this.UriPortal));
            xml.Append(string.Format("<get-uri>{0}</get-uri>", this.UriGet));

            xml.Append(string.Format("<sub-service>{0}</sub-service>", this.UriSubSvc));
            xml.Append(string.Format("<apply-sub-service>{0}</apply-sub-service>", this.UriApplySubSvc));
            xml.Append(string.Format("<ssi-app-sign-in>{0}</ssi-app-sign-in>", this.UriSsiAppSignIn));
            xml.Append(string.Format("<ssi-app-sign-out>{0}</ssi-app-sign-out>", this.UriSsiAppSignOut));
            xml.Append(string.Format("<get-general-info>{0}</get-general-info>", this.UriGetGeneralInfo));

            xml.Append(string.Format("<group-category>{0}</group-category>", this.GroupCategory));
            xml.Append(string.Format("<group-website>{0}</group-website>", this.GroupWebsite));

            #endregion

            #region 安全设定

            xml.Append(string.Format("<{0}>{1}</{0}>", "stun-urls", this.UriStun));

            #endregion

            // get-svc-order-status sits outside the regions, after the stun-urls element.
            xml.Append(string.Format("<{0}>{1}</{0}>", "get-svc-order-status", this.UriGetSvcOrderStatus));

            xml.Append(string.Format("<{0}>{1}</{0}>", "email-adapter", this.EmailAdapter));
            xml.Append(string.Format("<{0}>{1}</{0}>", "matching-portal", this.MatchingPortal));
            xml.Append(string.Format("<{0}>{1}</{0}>", "crbt-portal", this.CrbtPortal));

            // The string is built with a StringBuilder, so the closing tag must remain the last
            // Append for the element to be well formed.
            xml.Append("</servers>");

            return xml.ToString();
        }
    }
}
