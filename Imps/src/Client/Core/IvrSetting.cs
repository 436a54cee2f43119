/*
 * Reads the IVR participant limit and invite timeout from the SystemSetting given at construction,
 * passing 8 and 120 along with the keys. Each get queries SystemSetting again.
 */
namespace Imps.Client.Core
{
    public class IvrSetting
    {
        private SystemSetting _systemSetting;
        internal IvrSetting(SystemSetting systemSetting)
        {
            this._systemSetting = systemSetting;
        }

        [ConfigCategory(ConfigCategory.System)]
        public int MaxNumForIVR
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-ivr-participants", 8); }
        }

        [ConfigCategory(ConfigCategory.System)]
        public int TimeoutForIVRInvite
        {
            get { return this._systemSetting.GetPropertyValue<int>("ivr-invite-timeout", 120); }
        }
    }

}
