/*
 * Gives read-only access to the message-history settings. It stores nothing itself and reads each
 * value on demand from the SystemSetting passed to its constructor, so every read reflects that
 * object's current contents.
 */
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    public class MsgHistorySetting : PropertyDictionary
    {
        private SystemSetting _systemSetting;

        internal MsgHistorySetting(SystemSetting systemSetting)
        {
            _systemSetting = systemSetting;
        }

        [ConfigCategory(ConfigCategory.System)]
        public string UriDelMsgHistory
        {
            get 
            {
                return _systemSetting.GetPropertyValue<string>("delete-msg-history");
            }
        }

        [ConfigCategory(ConfigCategory.System)]
        public string UriQueryMsgHistory
        {
            get
            {
                return _systemSetting.GetPropertyValue<string>("query-msg-history");
            }
        }

        public int MsgHistoryPageSize
        {
            get
            {
                // 20 is passed as the default page size.
                return _systemSetting.GetPropertyValue<int>("MsgHistoryPageSize", 20);
            }
        }
    }
}
