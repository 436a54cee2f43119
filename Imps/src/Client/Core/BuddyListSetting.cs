/*
 * Exposes buddy-list limits as read-only integers. Each getter reads its value by a fixed key from
 * the SystemSetting passed in at construction, and nothing is cached, so every get queries
 * SystemSetting again.
 */
namespace Imps.Client.Core
{
    public class BuddyListSetting
    {
        private SystemSetting _systemSetting;
        internal BuddyListSetting(SystemSetting systemSetting)
        {
            this._systemSetting = systemSetting;
        }

        [ConfigCategory(ConfigCategory.System)]
        public int MaxBuddyNum
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-buddies"); }
        }

        public int MaxBlackList 
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-blacklist"); }
        }

        [ConfigCategory(ConfigCategory.System)]
        public int MaxChatFriendNum
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-chat-buddies"); }
        }

        [ConfigCategory(ConfigCategory.System)]
        public int MaxGroupNum
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-buddy-list"); }
        }

        /// <summary>
        /// 在*新加入飞信联系人*分组下的显示文本,小于一天显示【新加入】，一天至多天显示【New】
        /// </summary>
        public int NewBuddyTextDays
        {
            // Unlike the other getters, this one passes 3 along with the key. Its key also uses a
            // different naming style from the hyphenated keys above.
            get { return this._systemSetting.GetPropertyValue<int>("NewBuddyTextDays",3); }
        }
    }


}
