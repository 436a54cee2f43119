/*
 * Reads SMS length and count limits from the shared SystemSetting on each access. The four
 * System-category limits are read without a fallback. The batch receiver limit is marked
 * LocalFixed and falls back to 16 when no value is stored.
 */
namespace Imps.Client.Core
{
    public class SysSmsSetting
    {
        private SystemSetting _systemSetting;

        internal SysSmsSetting(SystemSetting systemSetting)
        {
            this._systemSetting = systemSetting;
        }

        [ConfigCategoryAttribute(ConfigCategory.System)]
        public int MaxMsgLenOnline
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-msg-length"); }
        }

        [ConfigCategoryAttribute(ConfigCategory.System)]
        public int MaxMsgLenSmsOnline
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-sms-length"); }
        }

        [ConfigCategoryAttribute(ConfigCategory.System)]
        public int MaxSmsNumPerMsg
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-msg-convert-sms"); }
        }

        [ConfigCategoryAttribute(ConfigCategory.System)]
        public int MaxUnicodeSmsLen
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-sms-unicode"); }
        }

        [ConfigCategoryAttribute(ConfigCategory.LocalFixed)]
        public int MaxFriendsNumBatchSms
        {
            get { return this._systemSetting.GetPropertyValue<int>("batch-sms-max-receivers", 16); }
        }
    }
}
