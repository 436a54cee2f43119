/*
 * Exposes client display texts and help URLs that are stored in a shared SystemSetting under
 * hyphenated keys, and serializes them back as a client-config XML element. Each property reads
 * its key on every access, so it reflects the latest stored value; a few supply defaults when the
 * key is absent. ToString reads every property, so any default or fallback appears in its output
 * too.
 */
using System.Xml;
using System.IO;

namespace Imps.Client.Core
{
    /// <summary>
    ///	系统默认配置
    /// </summary>
    public class SysClientConfig
    {
        /// <summary>
        /// NN_InfoRedirectUrl returns this value when the info-redirect-url key has no stored
        /// value.
        /// </summary>
        public const string REDIRECT_URL_BASE_DEFAULT = "https://sso.portal.example/SSIPortal/Redirect.aspx?key=";


        private SystemSetting _systemSetting;

        public SysClientConfig(SystemSetting systemSetting)
        { 
            this._systemSetting = systemSetting;
        }


        public string NN_SmsModeMainDes
        {
            get { return _systemSetting.GetPropertyValue<string>("sms-mode-main-desc"); }
        }

        public string NN_SmsModeInviteBuddy
        {
            get { return _systemSetting.GetPropertyValue<string>("sms-mode-invite-buddy"); }
        }

        public string NN_SmsModeNoContactList
        {
            get { return _systemSetting.GetPropertyValue<string>("sms-mode-no-contact-list"); }
        }

        public string NN_OnlineNoBuddies
        {
            get { return _systemSetting.GetPropertyValue<string>("online-no-buddies"); }
        }

        public string NN_OnlineGardenDes
        {
            get { return _systemSetting.GetPropertyValue<string>("online-garden-desc"); }
        }

        public string NN_MobileNoDist
        {
            get { return _systemSetting.GetPropertyValue<string>("mobile-no-dist"); }
        }

        public string NN_FreeChargeDescUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("fee-charge-desc-url"); }
        }

        public string NN_InfoRedirectUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("info-redirect-url", REDIRECT_URL_BASE_DEFAULT); }
        }

        public string NN_IvrChargeDesc
        {
            get { return _systemSetting.GetPropertyValue<string>("ivr-charge-desc", "资费请咨询当地5550100"); }
        }

        /// <summary>
        /// The count is stored as text. Any exception while reading or parsing it returns 3, so a
        /// stored value of "three" gives 3, just as a missing key does.
        /// </summary>
        public int NN_DailyMsgCount
        {
            get { 
                    try
                    {
                        string sc = _systemSetting.GetPropertyValue<string>("sysmsg-daily-display-count", "3");
                        return int.Parse(sc);
                    }
                    catch
                    {
                        return 3;
                    }
            }
        }

        public string NN_GroupMeaningUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("group-meaning-url"); }
        }

        public string NN_CreateGroupUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("how-to-create-group-url"); }
        }

        public string NN_FindGroupUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("how-to-find-group-url"); }
        }

        public string NN_ResponsibilityDeclUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("no-responsibility-declaration-url"); }
        }

        public string NN_ScoreFaqUrl
        {
            get { return _systemSetting.GetPropertyValue<string>("score-faq-url"); }
        }



        /// <summary>
        /// Writes one empty element that carries key and value attributes. XmlTextWriter escapes
        /// characters such as &amp; and &lt; in the attribute text.
        /// </summary>
        private void WriteKeyValue(XmlTextWriter tw, string nodeName, string key, string value)
        {
            tw.WriteStartElement(nodeName);
            tw.WriteAttributeString("key", key);
            tw.WriteAttributeString("value", value);
            tw.WriteEndElement();
        }

        /// <summary>
        /// Builds a client-config element with a version attribute and one child per setting, where
        /// each child's name equals its key attribute.
        /// </summary>
        public override string ToString()
        {
            string re = string.Empty;
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter tw = new XmlTextWriter(sw))
                {
                    tw.WriteStartElement("client-config");
                    // The version comes from a SystemSetting member rather than a stored key, so
                    // it is not among the key/value children.
                    tw.WriteAttributeString("version", _systemSetting.SysClientConfigVersion.ToString());

                    WriteKeyValue(tw, "fee-charge-desc-url", "fee-charge-desc-url", NN_FreeChargeDescUrl);
                    // This entry always has a value in the output, because NN_InfoRedirectUrl
                    // falls back to the constant.
                    WriteKeyValue(tw, "info-redirect-url", "info-redirect-url", NN_InfoRedirectUrl);
                    WriteKeyValue(tw, "ivr-charge-desc", "ivr-charge-desc", NN_IvrChargeDesc);
                    WriteKeyValue(tw, "mobile-no-dist", "mobile-no-dist", NN_MobileNoDist);
                    WriteKeyValue(tw, "online-garden-desc", "online-garden-desc", NN_OnlineGardenDes);
                    WriteKeyValue(tw, "online-no-buddies", "online-no-buddies", NN_OnlineNoBuddies);
                    WriteKeyValue(tw, "sms-mode-invite-buddy", "sms-mode-invite-buddy", NN_SmsModeInviteBuddy);
                    WriteKeyValue(tw, "sms-mode-main-desc", "sms-mode-main-desc", NN_SmsModeMainDes);
                    WriteKeyValue(tw, "sms-mode-no-contact-list", "sms-mode-no-contact-list", NN_SmsModeNoContactList);
                    // The parsed count is written back as digits, so an unreadable stored value is
                    // saved as 3.
                    WriteKeyValue(tw, "sysmsg-daily-display-count", "sysmsg-daily-display-count", NN_DailyMsgCount.ToString());
                    WriteKeyValue(tw, "group-meaning-url", "group-meaning-url", NN_GroupMeaningUrl);
                    WriteKeyValue(tw, "how-to-create-group-url", "how-to-create-group-url", NN_CreateGroupUrl);
                    WriteKeyValue(tw, "how-to-find-group-url", "how-to-find-group-url", NN_FindGroupUrl);
                    WriteKeyValue(tw, "no-responsibility-declaration-url", "no-responsibility-declaration-url", NN_ResponsibilityDeclUrl);
                    WriteKeyValue(tw, "score-faq-url", "score-faq-url", NN_ScoreFaqUrl);

                    tw.WriteEndElement();
                }
                // Read after the inner using block, so the XmlTextWriter has been disposed and has
                // flushed every end tag into the StringWriter.
                re = sw.ToString();
            }
            return re;
        }
    }
}
