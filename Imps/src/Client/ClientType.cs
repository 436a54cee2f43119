/*
 * Shared client-side enums, interfaces and delegates for conversations, groups, presence sensors,
 * content sharing, contact selection, and account and provisioning state. IPersistentManager is
 * the largest piece. Each of its Load/Save pairs hands an XML section to a PersistentDelegate that
 * the caller supplies. Portraits instead go through SavePortrait and LoadPortrait, which pass an
 * image together with a CRC. IPresenceSensor and ISuspendable are small contracts: one for sources
 * of presence, one for objects whose updates can be paused, resumed or forced.
 */
using System;
using Imps.Common;

namespace Imps.Client
{
    public enum ConversationOperation
    {
        ImChat=0,     // 开始Im聊天
        SmsChat=1,    // 开始
        MmsChat=2,
        SendFile=3,

    }
    public enum GroupOption
    {
        Normal=0,      // 正常
        Expand=1,     // 折叠
        MessageSetting=2, // 消息设置
        MemberList=3	// 成员列表
    }


    /// <summary>
    /// Starts at 1, so default(SensorWorkMode), which is 0, matches no named member.
    /// </summary>
    public enum SensorWorkMode
    {
        PushMode=1,
        PollMode=2
    }
    /// <summary>
    /// TCP, UDP and P2PSupportIPV6 sit in the high byte, and P2P (0xff00) covers that whole byte,
    /// so (value &amp; P2P) != 0 holds when any of them is set. RelayAndBlock uses the low byte,
    /// and All (0xffff) covers both bytes. For example, TCP | RelayAndBlock is 0x0101.
    /// </summary>
    [Flags]
    public enum ShareContentType
    { 
        None=0x00,
        TCP=0x0100,
        UDP=0x200,
        P2PSupportIPV6=0x0400,
        P2P=0xff00,
        RelayAndBlock=0x01,
        All=0xffff
    }

    /// <summary>
    /// LoadById takes a long id, while every Del*ById member takes the id as a string, so callers
    /// must convert between the two forms.
    /// </summary>
    public interface IPersistentManager
    {
        string TempDir { get; }

        string BaseDirForPortrait { get; }
        string BaseDirForMyUsedPortrait { get; }
        string BaseDirForGroupPortrait { get; }
        string BaseDirForHistory { get; set; }
        string BaseDirForImps { get; }
        string BaseDirForWindows { get; }
        long UserId { get; }
        
        string BaseDirForCurrentPortrait { get; }
        
        void LoadById(long userId);
        void DelById(string userId);
        void DelPermissionById(string userId);
        void DelUserInfoById(string userId);
        void DelUserCfgById(string userId);
        void DelContactsInfoById(string userId);
        void DelChatHistoryById(string userId);
        void DelPortraitsById(string userId);

        void DelPluginsCfgById(string userId);

        // 存取系统参数
        void SaveSystemConfig(PersistentDelegate save);
        void LoadSystemConfig(PersistentDelegate load);

        // 记住账户
        void LoadAccountsData(PersistentDelegate load);
        void SaveLocalAccountsData(PersistentDelegate save);

        // 记住Windows系统账户配置信息
        void LoadWindowsUserCfg(PersistentDelegate load);
        void SaveWindowsUserCfg(PersistentDelegate save);

        // 必须在UserId被赋值之后才能工作
        void SaveImpsUserConfig(PersistentDelegate save);
        void LoadImpsUserConfig(PersistentDelegate load);
        void SaveUserInfo(PersistentDelegate save);
        void LoadUserInfo(PersistentDelegate load);
        void SaveContacts(PersistentDelegate save);
        void LoadContacts(PersistentDelegate load);
        void SaveRecentBuddies(PersistentDelegate save);
        void LoadRecentBuddies(PersistentDelegate load);
        void LoadPermissions(PersistentDelegate load);
        void SavePermissions(PersistentDelegate save);
        void SaveScheduleSmses(PersistentDelegate save);
        void LoadScheduleSmses(PersistentDelegate load);
        void LoadSubscribedServiceInfos(PersistentDelegate load);
        void SaveSubscribedServiceInfos(PersistentDelegate save);

        /// <summary>
        /// 保存客户端插件数据
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="save"></param>
        void SavePluginData(string pluginName, PersistentDelegate save);

        /// <summary>
        /// 加载客户端插件数据
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="load"></param>
        void LoadPluginData(string pluginName, PersistentDelegate load);

        // 筹存头像, 同名的存储在用户CRC码相同下按照CRC分文件夹
        // crc==-1表示不留条件筹存, 大于0表示按照CRC筹存
        bool SavePortrait(IicUri uri, System.Drawing.Image portrait, int crc);
        /// <summary>
        /// Returns the stored CRC through the out parameter next to the image, matching the crc
        /// argument of SavePortrait.
        /// </summary>
        System.Drawing.Image LoadPortrait(IicUri uri, out int crc);

        // 级联用户的个人分组的分组信息
        void LoadPersonalGroupCategorys(PersistentDelegate load);
        void SavePersonalGroupCategorys(PersistentDelegate save);

        // 级联用户的个人分组信息
        void LoadPersonalGroups(PersistentDelegate load);
        void SavePersonalGroups(PersistentDelegate save);
    }

    public delegate void LoadByIdDelegate(long sid);
    /// <summary>
    /// One delegate type serves both loading and saving. The manager supplies an XML node, and the
    /// callback works on that section.
    /// </summary>
    public delegate void PersistentDelegate(System.Xml.XmlNode section);
    public delegate void LoadPersistentDelegate(System.Xml.XmlReader reader);
    public delegate void SavePersistentDelegate(System.Xml.XmlWriter writer);

    public enum SelectContactsType
    {
        None,
        MultiConversation, // 聊天
        GroupSms, // 群发短信
        Ivr,  // 多方通话
        InviteJoinGroup // 关注的所有人
        
    }

    /// <summary>
    /// Poll returns a bool. The sensed result is exposed through PresenseValue, PresenceDescription
    /// and ExInfo.
    /// </summary>
    public interface IPresenceSensor
    {
        int Priority { get; }
        string Name { get; }
        void Reset();
        bool Poll();
        MainPresence PresenseValue { get; }
        string PresenceDescription { get; }
        string ExInfo { get; }
    }

    public interface ISuspendable
    {
        void SuspendUpdate();
        void ResumeUpdate();
        void ForceUpdate();
    }

    /// <summary>
    /// Implicit values run from 0 to 9 in declaration order, so None is the default and later
    /// states compare greater.
    /// </summary>
    public enum UserAccountStatus
    {
        None, // Lornelix.Current没有初始化
        Initialized,// Lornelix.Current的状态,当Fetion.Init被调用时即认为是初始化了,但是Fetion.Current.Current.Status==Ready,运行下来的限制.但是下载更新程序可以了
        Loginning,// 方法Login被调用时
        Logon,// 收到OLINotify(Logon)时
        Logouting,//方法LogOut被调用时
        Logoff,//收到OLINotify(Logoff)时
        Disconnected,//发生了连接断开，但是自动重新连接
        WaitReconnect,// 发生了连接断开不自动重新连接，等待状态变化.
        StandBy,
        OfflineLogon, // 离线登录
    }

    /// <summary>
    /// Explicit values descend from Normal (101) to Removed (98). Unknown (10000) lies far outside
    /// that band.
    /// </summary>
    public enum UserProvisionStatus
    {
        Normal    = 101,
        Paused    = 100,
        Closed    = 99,
        Removed   = 98,
        Unknown   = 10000
    }

}
