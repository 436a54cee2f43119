/*
 * Holds the main-window settings in three groups, each with its own XML writer and reader. The
 * contact-list view options (GroupByMode, DisplayMode, ShowOnlineContactOnly, ShowMoreDetails)
 * live in the inherited property dictionary as ProposedData values; ToString writes them and
 * LoadXml reads them back. The window options are split: TopMost, the hot keys and the auto-popup
 * and auto-hide values are dictionary entries, while the last position and size are plain fields.
 * ToWndXml and LoadWndXml carry both kinds. TreeExpandStatus and ShowMouseTrails are plain fields
 * handled by ToLocalUserCfg and LoadLocalUserCfg, and the three writers share the root element
 * returned by RootNode.
 */
using System.Xml;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    public class MainWindowSetting : PropertyDictionary, IUserConfig
    {
        /// <summary>
        /// This is the fallback show hot key. HotKeyShowMainwindow passes it as the default when
        /// nothing is stored under "HotKey", and HotKeyShowMainwindowFinal returns it whenever the
        /// stored value is 0.
        /// </summary>
        public const uint HotKeyShowMainwindowDef = 0x00BE0001;

        /// <summary>
        /// The last window bounds are kept in fields rather than in the dictionary, so the
        /// TryRemove calls in ClearWndCfg do not reset them. LoadWndXml and the four setters below
        /// are the only code that writes them.
        /// </summary>
        private int _lastX;
        private int _lastY;
        private int _lastWidth;
        private int _lastHeight;

        /// <summary>
        /// These are plain fields rather than dictionary entries, so they pass through
        /// ToLocalUserCfg and LoadLocalUserCfg only.
        /// </summary>
        private bool _ShowMouseTrails;
        /// <summary>
        /// It starts as an empty string rather than null, so ToLocalUserCfg writes an empty CDATA
        /// section before anything has been loaded.
        /// </summary>
        private string _TreeExpandStatus = string.Empty;

        internal MainWindowSetting()
        {
        }

        #region 本地用户配置选项

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<int> GroupByMode
        {
            get
            {
                // The value is looked up under the property's own name, with 0 as the fallback.
                // The setter is internal, so code outside the assembly can only read it.
                var property = InnerGetPropertyValue<ProposedData<int>>("GroupByMode", new ProposedData<int>(0));
                return property;
            }
            internal set
            {
                InnerSetPropertyValue("GroupByMode", value);
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<int> DisplayMode
        {
            get
            {
                // The fallback here is 1, unlike GroupByMode's 0.
                var property = InnerGetPropertyValue<ProposedData<int>>("DisplayMode", new ProposedData<int>(1));
                return property;
            }
            internal set
            {
                InnerSetPropertyValue("DisplayMode", value);
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> ShowOnlineContactOnly
        {
            get
            {
                return InnerGetPropertyValue<ProposedData<bool>>("ShowOnlineContactOnly", new ProposedData<bool>(false));
            }
            internal set
            {
                InnerSetPropertyValue("ShowOnlineContactOnly", value);
            }
        }

        /// <summary>
        /// Unlike the view options above, this one has a public setter and no ConfigCategory
        /// attribute, and ClearUserCfg does not remove it.
        /// </summary>
        public ProposedData<bool> ShowMoreDetails
        {
            get 
            { 
                return InnerGetPropertyValue<ProposedData<bool>>("ShowMoreDetails", new ProposedData<bool>(true)); 
            }
            set 
            {
                InnerSetPropertyValue("ShowMoreDetails", value); 
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public string TreeExpandStatus
        {
            get
            {
                return _TreeExpandStatus;
            }
            set
            {
                _TreeExpandStatus = value;
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public bool ShowMouseTrails
        {
            get
            {
                return _ShowMouseTrails;
            }
            set
            {
                _ShowMouseTrails = value;
            }
        }

        #endregion


        #region 本地窗口配置选项

        public bool AutoPopup
        {
            get
            {
                // The fallback is true, so when LoadWndXml meets an unparsable AutoPopup element
                // it leaves this at its current or default value.
                return InnerGetPropertyValue<bool>("AutoPopup", true);
            }
            set
            {
                InnerSetPropertyValue("AutoPopup", value);
            }
        }

        public bool TopMost
        {
            get
            {
                return InnerGetPropertyValue<bool>("TopMost", false);
            }
            set
            {
                InnerSetPropertyValue("TopMost", value);
            }
        }

        public uint HotKeyShowMainwindow
        {
            get
            {
                // The value is stored under the key "HotKey", while ToWndXml and LoadWndXml use
                // the element name HotKeyShowMainwindow.
                return InnerGetPropertyValue<uint>("HotKey", MainWindowSetting.HotKeyShowMainwindowDef);
            }
            set
            {
                InnerSetPropertyValue("HotKey", value);
            }
        }

        public uint HotKeyHideMainwindow
        {
            get
            {
                // The fallback is 0, and unlike the show key there is no Final variant that
                // substitutes a default.
                return InnerGetPropertyValue<uint>("HotKeyHide", 0);
            }
            set
            {
                InnerSetPropertyValue("HotKeyHide", value);
            }
        }

        public uint HotKeyShowMainwindowFinal
        {
            get
            {
                // A value of 0 is treated as unset. For example, after LoadWndXml reads an empty
                // or non-numeric HotKeyShowMainwindow element, uint.TryParse yields 0 and this
                // getter returns HotKeyShowMainwindowDef instead.
                if (HotKeyShowMainwindow != 0)
                {
                    return HotKeyShowMainwindow;
                }
                return HotKeyShowMainwindowDef;
            }
        }

        public int AutoHideSeconds
        {
            get
            {
                // The fallback is 30. When the element text is not an integer, LoadWndXml stores
                // 0, which replaces this default.
                return InnerGetPropertyValue<int>("AutoHideSeconds", 30);
            }
            set
            {
                InnerSetPropertyValue("AutoHideSeconds", value);
            }
        }

        public bool AutoHide
        {
            get
            {
                return InnerGetPropertyValue<bool>("AutoHide", false);
            }
            set
            {
                InnerSetPropertyValue("AutoHide", value);
            }
        }

        public int LastPostionX
        {
            get
            {
                return _lastX;
            }
            set
            {
                _lastX = value;
            }
        }

        public int LastPostionY
        {
            get
            {
                return _lastY;
            }
            set
            {
                _lastY = value;
            }
        }

        public int LastWidth 
		{
            get
            {
                return _lastWidth;
            }
            set
            {
                _lastWidth = value;
            }
        } 

        public int LastHeight 
		{
            get
            {
                return _lastHeight;
            }
            set
            {
                _lastHeight = value;
            }
        }

        #endregion

        /// <summary>
        /// Reads the view options in the shape that ToString writes. Only ShowOnlineContactOnly and
        /// ShowMoreDetails are parsed as booleans. Every other child name, including names that
        /// match no property, is parsed as an integer and stored under that name as
        /// ProposedData&lt;int&gt;.
        /// </summary>
        public void LoadXml(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ShowOnlineContactOnly":
                    case "ShowMoreDetails":
                        {
                            var value = false;
                            // The parse result is ignored, and TryParse sets value to false on
                            // text that is not a boolean, so bad input stores false rather than
                            // keeping the earlier setting. Parsing ignores case, so "True" and
                            // "false" both work.
                            bool.TryParse(node.InnerText, out value);
                            InnerSetPropertyValue(node.Name, (ProposedData<bool>)value);
                        }
                        break;
                    default:
                        {
                            var value = 0;
                            // Non-numeric text stores 0. For example, an empty GroupByMode element
                            // sets grouping to 0.
                            int.TryParse(node.InnerText, out value);
                            InnerSetPropertyValue(node.Name, (ProposedData<int>)value);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Matches the element names that ToWndXml writes. Dictionary-backed options go through
        /// their setters, while the position and size go straight into the fields. Unknown element
        /// names fall to the default case and are ignored.
        /// </summary>
        public void LoadWndXml(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                // These are declared inside the loop, so each node starts from false and 0 and
                // never inherits a value parsed from an earlier element.
                bool b = false;
                int i = 0;
                switch (node.Name)
                {
                    case "TopMost":
                        // The parse result is ignored, so unparsable text sets TopMost to false.
                        bool.TryParse(node.InnerText, out b);
                        TopMost = b;                       
                        break;

                    case "HotKeyShowMainwindow":
                        uint u = 0;
                        // If the parse fails, u is 0, which HotKeyShowMainwindowFinal later
                        // replaces with the default key.
                        uint.TryParse(node.InnerText, out u);
                        HotKeyShowMainwindow = u;                        
                        break;

                    case "HotKeyHideMainwindow":
                        uint u2 = 0;
                        uint.TryParse(node.InnerText, out u2);
                        HotKeyHideMainwindow = u2;
                        break;

                    case "AutoPopup":
                        // This is the only case that checks the parse result, so bad text leaves
                        // AutoPopup as it was.
                        if (bool.TryParse(node.InnerText, out b))
                        {                            
                            AutoPopup = b;
                        }
                        break;

                    case "AutoHide":
                        // As with TopMost, a failed parse turns AutoHide off.
                        bool.TryParse(node.InnerText, out b);
                        AutoHide = b;

                        break;

                    case "AutoHideSeconds":
                        int.TryParse(node.InnerText, out i);
                        AutoHideSeconds = i;
                        break;

                    // Writing the field directly skips the property setter; the two have the same
                    // effect here.
                    case "LastX":
                        int.TryParse(node.InnerText, out i);
                        _lastX = i;
                        break;

                    case "LastY":
                        int.TryParse(node.InnerText, out i);
                        _lastY = i;
                        break;

                    case "LastWidth":
                        int.TryParse(node.InnerText, out i);
                        _lastWidth = i;
                        break;

                    case "LastHeight":
                        int.TryParse(node.InnerText, out i);
                        _lastHeight = i;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the four view options in the shape LoadXml reads, with each value formatted by
        /// its ProposedData ToString. A value that was never stored is written as its getter's
        /// fallback.
        /// </summary>
        public override string ToString()
        {
            string xml = string.Format("<{0}>", "MainWindowSetting");
            xml += string.Format("<{0}>{1}</{0}>", "GroupByMode", this.GroupByMode);
            xml += string.Format("<{0}>{1}</{0}>", "DisplayMode", this.DisplayMode);
            xml += string.Format("<{0}>{1}</{0}>", "ShowOnlineContactOnly", this.ShowOnlineContactOnly);
            xml += string.Format("<{0}>{1}</{0}>", "ShowMoreDetails", this.ShowMoreDetails);
            xml += string.Format("</{0}>", "MainWindowSetting");

            return xml;
        }

        /// <summary>
        /// Writes the window options under the element names LoadWndXml matches. The show hot key
        /// is written from HotKeyShowMainwindow, not from the Final property, so a stored 0 is
        /// written as 0.
        /// </summary>
        public string ToWndXml()
        {
            string xml = "<MainWindowSetting>";

            xml += string.Format("<TopMost>{0}</TopMost>", TopMost);
            xml += string.Format("<HotKeyShowMainwindow>{0}</HotKeyShowMainwindow>", HotKeyShowMainwindow);
            xml += string.Format("<HotKeyHideMainwindow>{0}</HotKeyHideMainwindow>", HotKeyHideMainwindow);
            xml += string.Format("<AutoPopup>{0}</AutoPopup>", AutoPopup.ToString());
            xml += string.Format("<AutoHide>{0}</AutoHide>", AutoHide.ToString());
            xml += string.Format("<AutoHideSeconds>{0}</AutoHideSeconds>", AutoHideSeconds);
            xml += string.Format("<LastX>{0}</LastX>", LastPostionX);
            xml += string.Format("<LastY>{0}</LastY>", LastPostionY);
            xml += string.Format("<LastWidth>{0}</LastWidth>", LastWidth);
            xml += string.Format("<LastHeight>{0}</LastHeight>", LastHeight);

            xml += "</MainWindowSetting>";

            return xml;
        }

        /// <summary>
        /// Removes these names from the dictionary through TryRemove. The position and size fields
        /// are not touched.
        /// </summary>
        public void ClearWndCfg()
        {
            TryRemove("TopMost");
            TryRemove("HotKeyShowMainwindow");
            TryRemove("HotKeyHideMainwindow");
            TryRemove("AutoPopup");
            TryRemove("AutoHide");
            TryRemove("AutoHideSeconds");
            TryRemove("LastX");
            TryRemove("LastY");
            TryRemove("LastWidth");
            TryRemove("LastHeight");
        }

        #region IUserConfig Members

        /// <summary>
        /// Matches the root element that ToString, ToWndXml and ToLocalUserCfg write.
        /// </summary>
        public string RootNode
        {
            get
            {
                return "MainWindowSetting";
            }
        }

        /// <summary>
        /// Reads only TreeExpandStatus and ShowMouseTrails and skips any other child. InnerText
        /// returns the CDATA content that ToLocalUserCfg writes, without the CDATA wrapper.
        /// </summary>
        public void LoadLocalUserCfg(XmlNode node)
        {
            foreach (XmlNode xn in node.ChildNodes)
            {
                switch (xn.Name)
                {
                    case "TreeExpandStatus":
                        _TreeExpandStatus = xn.InnerText;
                        break;
                    case "ShowMouseTrails":
                        // Parses straight into the field, so text that is not a boolean sets
                        // ShowMouseTrails to false.
                        bool.TryParse(xn.InnerText, out _ShowMouseTrails);
                        break;
                }
            }
        }

        public string ToLocalUserCfg()
        {
            string xml = string.Format("<{0}>", "MainWindowSetting");
            // The CDATA section lets the expand status hold characters such as < and & without
            // entity escaping.
            xml += string.Format("<{0}><![CDATA[{1}]]></{0}>", "TreeExpandStatus", this.TreeExpandStatus);
            xml += string.Format("<{0}>{1}</{0}>", "ShowMouseTrails", this.ShowMouseTrails);
            xml += string.Format("</{0}>", "MainWindowSetting");
            return xml;
        }

        /// <summary>
        /// Removes the three view options stored under their property names. ShowMoreDetails is not
        /// in this list.
        /// </summary>
        public void ClearUserCfg()
        {
            TryRemove("GroupByMode");
            TryRemove("DisplayMode");
            TryRemove("ShowOnlineContactOnly");
        }

        /// <summary>
        /// The local user options are fields, not dictionary entries, and this method leaves them
        /// as they are.
        /// </summary>
        public void ClearLocalUserCfg()
        {
        }
        #endregion

        /// <summary>
        /// Clears only the user options. The window options need a separate ClearWndCfg call.
        /// </summary>
        internal override void Clear()
        {
            ClearUserCfg();
            ClearLocalUserCfg();
        }

        /// <summary>
        /// Exposes the base-class reset to code inside the assembly.
        /// </summary>
        internal void ResetProposedProperties()
        {
            InnerResetProposedProperties();
        }
    }
}
