/*
 * Provides read-only portrait limits and addresses, each fetched on demand from the SystemSetting
 * given at construction. None of the getters read this object's own dictionary.
 */
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    public class PortraitSetting : PropertyDictionary
    {
        private SystemSetting _sysSetting;

        internal PortraitSetting(SystemSetting sysSetting)
        {
            _sysSetting = sysSetting;
        }

        public int MaxPortraitUnit 
        { 
            get 
            {
                // 192 is passed as the default here, and MaxPortraitContentLength below uses 200.
                return _sysSetting.GetPropertyValue<int>(
                    "MaxPortraitUnit", 192);
            } 
        }

        public int MaxPortraitContentLength
        {
            get
            {
                return _sysSetting.GetPropertyValue<int>(
                    "MaxPortraitContentLength", 200);
            }
        }
        public string PortraitFileType
        {
            get { return _sysSetting.GetPropertyValue<string>("portrait-file-type"); }
        }
        public string UriDownloadPortrait
        {
            get { return _sysSetting.GetPropertyValue<string>("get-portrait"); }
        }
        /// <summary>
        /// UriUploadPortrait and UriSetPortrait both read the set-portrait key, so they return the
        /// same value.
        /// </summary>
        public string UriUploadPortrait
        {
            get { return _sysSetting.GetPropertyValue<string>("set-portrait"); }
        }
        public string UriSetPortrait
        {
            get { return _sysSetting.GetPropertyValue<string>("set-portrait"); }
        }
        public string UriDelPortrait
        {
            get { return _sysSetting.GetPropertyValue<string>("del-portrait"); }
        }
    }
}
