/*
 * Stores six user options as ProposedData values in the inherited dictionary: four booleans and
 * two integer counts, each keyed by its property name. ToString writes all six under a
 * SensorSetting root, and LoadXml reads them back by element name, choosing the parse type from
 * that name. Of the IUserConfig members, only RootNode returns anything meaningful. The loaders do
 * nothing, the writers return empty strings and the clear methods remove nothing, so these options
 * live only in the LoadXml and ToString format.
 */
using Imps.Client.Resource;
using System.Xml;

namespace Imps.Client.Core
{
    public class SensorSetting : PropertyDictionary, IUserConfig
    {
        internal SensorSetting()
        {
        }
        
        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> AwayOnIdle
        {
            get
            {
                // The fallback is true, as it is for AwayOnScreenSaver and BusyOnFullScreen.
                return InnerGetPropertyValue<ProposedData<bool>>("AwayOnIdle", new ProposedData<bool>(true));
            }
            internal set
            {
                InnerSetPropertyValue("AwayOnIdle", value);
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<int> AwayOnIdleMinutes
        {
            get
            {
                // The fallback is 5.
                return InnerGetPropertyValue<ProposedData<int>>("AwayOnIdleMinutes", new ProposedData<int>(5));
            }
            internal set
            {
                InnerSetPropertyValue("AwayOnIdleMinutes", value);
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> AwayOnScreenSaver
        {
            get
            {
                return InnerGetPropertyValue<ProposedData<bool>>("AwayOnScreenSaver", new ProposedData<bool>(true));
            }
            internal set
            {
                InnerSetPropertyValue("AwayOnScreenSaver", value);
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> OfflineOnIdle
        {
            get
            {
                return new ProposedData<bool>(false);
            }
            internal set
            {
                InnerSetPropertyValue("OfflineOnIdle", value);
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<int> OfflineOnIdleHours
        {
            get
            {
                // The fallback is 2.
                return InnerGetPropertyValue<ProposedData<int>>("OfflineOnIdleHours", new ProposedData<int>(2));
            }
            internal set
            {
                // Stores a new ProposedData built from the int conversion of value, rather than
                // the instance that was passed in.
                InnerSetPropertyValue("OfflineOnIdleHours", new ProposedData<int>((int)value));
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> BusyOnFullScreen
        {
            get
            {
                return InnerGetPropertyValue<ProposedData<bool>>("BusyOnFullScreen", new ProposedData<bool>(true));
            }
            internal set
            {
                InnerSetPropertyValue("BusyOnFullScreen", value);
            }
        }

        /// <summary>
        /// Only the two count elements are parsed as integers. Every other child name, known or
        /// not, is parsed as a boolean and stored under that name. A failed parse stores 0 or
        /// false; for example, AwayOnIdleMinutes with the text "abc" becomes 0.
        /// </summary>
        public void LoadXml(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {                
                switch (node.Name)
                {
                    case "AwayOnIdleMinutes":
                    case "OfflineOnIdleHours":
                        {
                            var value = 0;
                            int.TryParse(node.InnerText, out value);
                            InnerSetPropertyValue(node.Name, (ProposedData<int>)value);
                        }
                        break;
                    default:
                        {
                            var value = false;
                            bool.TryParse(node.InnerText, out value);
                            InnerSetPropertyValue(node.Name, (ProposedData<bool>)value);
                        }
                        break;
                }
            }            
        }

        

        /// <summary>
        /// The element names match the property names that LoadXml uses as dictionary keys. Each
        /// value comes from its ProposedData ToString, and a value never stored is written as its
        /// getter's fallback.
        /// </summary>
        public override string ToString()
        {
            string xml = "<SensorSetting>";
            xml += "<AwayOnIdle>" + AwayOnIdle.ToString() + "</AwayOnIdle>";
            xml += "<AwayOnIdleMinutes>" + AwayOnIdleMinutes.ToString() + "</AwayOnIdleMinutes>";
            xml += "<AwayOnScreenSaver>" + AwayOnScreenSaver.ToString() + "</AwayOnScreenSaver>";
            xml += "<OfflineOnIdle>" + OfflineOnIdle.ToString() + "</OfflineOnIdle>";
            xml += "<OfflineOnIdleHours>" + OfflineOnIdleHours.ToString() + "</OfflineOnIdleHours>";
            xml += "<BusyOnFullScreen>" + BusyOnFullScreen.ToString() + "</BusyOnFullScreen>";         
            xml += "</SensorSetting>";

            return xml;
        }

        /// <summary>
        /// A public wrapper around the base-class reset.
        /// </summary>
        public void ResetProposedProperties()
        {
            InnerResetProposedProperties();
        }

        #region IUserConfig Members

        public string RootNode
        {
            get
            {
                return "SensorSetting";
            }
        }

        /// <summary>
        /// Does nothing, because none of these options belong to the window configuration.
        /// </summary>
        public void LoadWndXml(XmlNode node)
        {
            return;
        }

        public void LoadLocalUserCfg(XmlNode node)
        {
            return;
        }

        /// <summary>
        /// Returns an empty string, so a caller that appends this to a window document adds
        /// nothing.
        /// </summary>
        public string ToWndXml()
        {
            return string.Empty;
        }

        /// <summary>
        /// Also returns an empty string, since no local user options are kept here.
        /// </summary>
        public string ToLocalUserCfg()
        {
            return string.Empty;
        }

        /// <summary>
        /// Removes nothing, so the sensor options stay in the dictionary after a user-config clear.
        /// </summary>
        public void ClearUserCfg()
        {
            return;
        }

        public void ClearLocalUserCfg()
        {
            return;
        }

        public void ClearWndCfg()
        {
            return;
        }
        #endregion
    }
}
