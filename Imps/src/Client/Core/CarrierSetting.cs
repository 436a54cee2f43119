/*
 * Exposes carrier-specific settings as typed read-only properties, all backed by one shared
 * SystemSetting rather than by this dictionary's own storage. LoadXml parses a carrier XML node
 * into that SystemSetting, and the properties read the values back by key. ToString writes them
 * out in the same element layout that LoadXml accepts, so a saved string can be loaded again. The
 * constructor also publishes the object through the static Instance.
 */
using System;
using System.Text;

namespace Imps.Client.Core
{
    public class CarrierSetting : PropertyDictionary
    {
        private SystemSetting _systemSetting;
        /// <summary>
        /// Each constructor call sets this, so Instance returns the most recently constructed
        /// object and stays null until one has been built.
        /// </summary>
        private static CarrierSetting _instance;

        #region 【系统启动时需要获取一些运营商信息】
        internal CarrierSetting(SystemSetting systemSetting)
        {
            this._systemSetting = systemSetting;
            _instance = this;
        }

        public static CarrierSetting Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 运营商配置版本
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int Version
        {
            get { return _systemSetting.GetPropertyValue<int>("version"); }
        }

        /// <summary>
        /// 当前运营商短名称
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string CarrierShortName
        {
            get { return _systemSetting.GetPropertyValue<string>("CarrierShortName"); }
        }

        /// <summary>
        /// 当前运营商全称
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string CarrierFullName
        {
            get { return _systemSetting.GetPropertyValue<string>("CarrierFullName"); }
        }

        /// <summary>
        /// 当前运营商英文名称
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string CarrierEnglishName
        {
            get { return _systemSetting.GetPropertyValue<string>("CarrierEnglishName"); }
        }

        /// <summary>
        /// 当前IMPS服务本地名称
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string ImpsServiceLocalName
        {
            get { return _systemSetting.GetPropertyValue<string>("ImpsServiceLocalName"); }
        }

        /// <summary>
        /// 当前IMPS服务英文名称
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string ImpsServiceEnglishName
        {
            get { return _systemSetting.GetPropertyValue<string>("ImpsServiceEnglishName"); }
        }

        /// <summary>
        /// 是否需要隔离关系
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public bool MatchSubscribeNeeded
        {
            get { return _systemSetting.GetPropertyValue<bool>("MatchSubscribeNeeded"); }
        }

        /// <summary>
        /// 本运营商是否支持手机配对服务
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public bool MatchServiceEnabled
        {
            // Unlike the other flags, this one reads as true when the key has never been stored.
            get { return _systemSetting.GetPropertyValue<bool>("MatchServiceEnabled", true); }
        }

        /// <summary>
        /// 是否支持跨网发送
        /// </summary>
        public bool SupportOtherCarrier
        {
            get { return _systemSetting.GetPropertyValue<bool>("SupportOtherCarrier"); }
        }

        /// <summary>
        /// 支持IMPU互通
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public bool SupportFederation
        {
            get { return _systemSetting.GetPropertyValue<bool>("SupportFederation"); }
        }

        /// <summary>
        /// Stored as one comma-separated string. For example, "zh-CN,en-US" splits into two
        /// entries, and ToString joins them back with commas.
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        private string[] SupportedLanguages
        {
            get { return _systemSetting.GetPropertyValue<string>("SupportedLanguages").Split(','); }
        }


        public string AdWord
        {
            // Falls back to a fixed caption when no AdWord node was loaded. ToString does not
            // write this value.
            get { return _systemSetting.GetPropertyValue<string>("AdWord", "意见反馈"); }
        }
        #endregion

        /// <summary>
        /// Only the root's version attribute and its direct children are read. Every child is
        /// stored under its element name, so a later load overwrites keys set by an earlier one.
        /// </summary>
        public void LoadXml(System.Xml.XmlNode xmlNode)
        {
            if (xmlNode.Attributes.Count > 0)
            {
                int carrierVer = 0;
                // TryParse leaves carrierVer at 0 on text such as "v3", so an unreadable version
                // is stored as 0.
                int.TryParse(xmlNode.Attributes["version"].Value, out carrierVer);
                _systemSetting.SetPropertyValue<int>("version", carrierVer);
            }

            foreach (System.Xml.XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    // These flags are parsed with bool.TryParse, which accepts "true" or "False"
                    // in any case; any other text, such as "1", stores false. ToString writes them
                    // through string.Format as "True" or "False", which parse back unchanged.
                    case "MatchSubscribeNeeded":
                    case "SupportOtherCarrier":
                    case "SupportFederation":
                    case "MatchServiceEnabled":
                        {
                            bool tempVal = false;
                            bool.TryParse(node.InnerText, out tempVal);
                            _systemSetting.SetPropertyValue<bool>(node.Name, tempVal);
                        }
                        break;
                    // This alternate element name is mapped onto the SupportOtherCarrier key, so
                    // both spellings feed the same property.
                    case "SupportOtherOperator":
                        {
                            bool tempVal = false;
                            bool.TryParse(node.InnerText, out tempVal);
                            _systemSetting.SetPropertyValue<bool>("SupportOtherCarrier", tempVal);
                        }
                        break;
                    default:
                        // Every other child is kept as its InnerXml string, so markup nested
                        // inside the element is preserved as text. That text is what the string
                        // properties return.
                        _systemSetting.SetPropertyValue<string>(node.Name, node.InnerXml);
                        break;
                }
            }
        }

        /// <summary>
        /// Produces a CarrierSetting element whose children match the cases LoadXml handles. Each
        /// value is read through the properties, so MatchServiceEnabled appears as True when it was
        /// never loaded.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("<CarrierSetting version=\"{0}\" >", Version));
            sb.Append(string.Format("<{0}>{1}</{0}>", "MatchServiceEnabled", MatchServiceEnabled));
            sb.Append(string.Format("<CarrierShortName>{0}</CarrierShortName>", CarrierShortName));
            sb.Append(string.Format("<CarrierFullName>{0}</CarrierFullName>", CarrierFullName));
            sb.Append(string.Format("<CarrierEnglishName>{0}</CarrierEnglishName>", CarrierEnglishName));
            sb.Append(string.Format("<ImpsServiceLocalName>{0}</ImpsServiceLocalName>", ImpsServiceLocalName));
            sb.Append(string.Format("<ImpsServiceEnglishName>{0}</ImpsServiceEnglishName>", ImpsServiceEnglishName));
            sb.Append(string.Format("<MatchSubscribeNeeded>{0}</MatchSubscribeNeeded>", MatchSubscribeNeeded));
            // The element is written as SupportOtherOperator; LoadXml stores it under
            // SupportOtherCarrier, so this value reads back into SupportOtherCarrier.
            sb.Append(string.Format("<SupportOtherOperator>{0}</SupportOtherOperator>", SupportOtherCarrier));
            sb.Append(string.Format("<SupportFederation>{0}</SupportFederation>", SupportFederation));
            sb.Append(string.Format("<SupportedLanguages>{0}</SupportedLanguages>", string.Join(",", SupportedLanguages)));
            sb.Append("</CarrierSetting>");
            return sb.ToString();
        }

        private static object _lock = new object();
    }
}
