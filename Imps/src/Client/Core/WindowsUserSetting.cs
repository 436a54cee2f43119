/*
 * Holds settings kept only for the local Windows account. AutoStart lives in a plain field that
 * starts as true, not in the property dictionary, and ToWndXml writes it as True or False. The
 * network settings object is taken from NetworkSetting.Instance when this object is created. The
 * internal generic accessors forward to the dictionary's inner get and set methods.
 */
namespace Imps.Client.Core
{
    using System.Xml;

    public class WindowsUserSetting : PropertyDictionary
    {
        /// <summary>
        /// Captured once at construction, so a NetworkSetting.Instance created or replaced later is
        /// not seen here.
        /// </summary>
        private NetworkSetting _networkSetting = NetworkSetting.Instance;
        private bool _autoStart = true;
        public WindowsUserSetting() { }


        #region	【仅存储在客户端的设置信息】

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public bool AutoStart
        {
            get { return _autoStart; }
            set { _autoStart = value; }
        }

        public NetworkSetting NetworkSetting
        {
            get { return _networkSetting; }
        }


        #endregion

        #region IUserConfig Members

        public void LoadWndXml(XmlNode xmlNode)
        {

        }

        public string ToWndXml()
        {
            return string.Format("<AutoStart>{0}</AutoStart>", AutoStart);
        }

        #endregion

        internal T GetPropertyValue<T>(string propertyKey)
        {
            return InnerGetPropertyValue<T>(propertyKey);
        }

        internal T GetPropertyValue<T>(string propertyKey,T defaultValue)
        {
            return InnerGetPropertyValue<T>(propertyKey,defaultValue);
        }

        internal void setPropertyValue<T>(string propertyKey, T objValue)
        {
            InnerSetPropertyValue<T>(propertyKey, objValue);
        }
    }
}
