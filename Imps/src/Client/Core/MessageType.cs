namespace Imps.Client.Core
{
    /// <summary>
    /// 消息类型。
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 发送即时消息。
        /// </summary>
        IM = 1,

        /// <summary>
        /// 发送系统消息。
        /// </summary>
        RouteSMS = 2,

        /// <summary>
        /// 发送强制系统消息。
        /// </summary>
        ForceSMS = 4,

        /// <summary>
        /// 发送即时文件消息。
        /// </summary>
        ImFile = 16,

        /// <summary>
        /// 发送Wap推送文件消息。
        /// </summary>
        WapPushFile = 32,

        /// <summary>
        /// 添加好友消息。
        /// </summary>
        AddBuddyRequest = 256,

        /// <summary>
        /// 同意或拒绝添加好友通知消息。
        /// </summary>
        AddBuddyResponse = 512,

        /// <summary>
        /// 删除好友消息。
        /// </summary>
        DeleteBuddy = 1024,

        /// <summary>
        /// 你已成功加入组。
        /// </summary>
        JoinGroup = 4096,

        /// <summary>
        /// 自己退出组消息。
        /// </summary>
        ExitGroup = 8192,

        /// <summary>
        /// 你已被移出组。
        /// </summary>
        EjectGroup = 16384,

        /// <summary>
        /// 邀请加入组。
        /// </summary>
        InviteJoinGroup = 32768,

        /// <summary>
        /// 系统消息。
        /// </summary>
        System = 1 << 16,

        /// <summary>
        /// 即时消息。
        /// </summary>
        Message = 0x0F,

        /// <summary>
        /// 文件消息。
        /// </summary>
        File = 0xF0,

        /// <summary>
        /// 好友相关消息。
        /// </summary>
        Buddy = 0xF00,

        /// <summary>
        /// 组会话相关消息。
        /// </summary>
        Group = (JoinGroup | ExitGroup | EjectGroup | InviteJoinGroup),

        /// <summary>
        /// 发送全部类型消息。
        /// </summary>
        All = int.MaxValue
    }

}
