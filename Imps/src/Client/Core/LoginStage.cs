namespace Imps.Client.Core
{
    /// <summary>
    /// 用户登录阶段表
    /// </summary>
    public enum LoginStage
    {
        /// <summary>
        /// 未知阶段。
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 获取系统配置。
        /// </summary>
        RetriveSystemConfig = 1000,

        /// <summary>
        /// 通过SSIAPP授权。
        /// </summary>
        LoginToSSIPortal = 1001,

        /// <summary>
        /// 在线失败,试图获取Uri.
        /// </summary>
        RetriveUri = 1002,

        /// <summary>
        /// 登录飞信服务器。
        /// </summary>
        ConnectToSipc = 1003,

        /// <summary>
        /// 通过飞信SIP-C注册。
        /// </summary>
        SipcRegister = 1004,

        /// <summary>
        /// 通过飞信SIP-C授权。
        /// </summary>
        SipcAuth = 1005,

        /// <summary>
        /// 获取个人资料。
        /// </summary>
        RetrivePersonalInfo = 1010,

        /// <summary>
        /// 获取积分信息
        /// </summary>
        GetScore = 1013,

        /// <summary>
        /// 获取多子邮箱信息
        /// </summary>
        GetMobilEmailInfo = 1014,

        /// <summary>
        /// 获取联系人列表。
        /// </summary>
        GetContactsList = 1015,

        /// <summary>
        /// 获取联系人权限
        /// </summary>
        GetPermission = 1017,

        /// <summary>
        /// 订阅联系人状态。
        /// </summary>
        SubscribePresence = 1020,

        /// <summary>
        /// 获取联系人详细信息。
        /// </summary>
        GetContactsInfo = 1025,

        /// <summary>
        /// 设置在线状态。
        /// </summary>
        ChangePresence = 1030,

        /// <summary>
        /// 获取离线消息。
        /// </summary>
        GetOfflineMessage = 1050,

        /// <summary>
        /// 获取频道信息。
        /// </summary>
        GetChannelInfo = 1055,

        /// <summary>
        /// 获取头像。
        /// </summary>
        DownloadPortrait = 1060,

        /// <summary>
        /// 重新登录。
        /// </summary>
        Retry = 1070
    }

}
