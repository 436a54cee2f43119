/*
 * A central catalogue of the string keys, section names and URI names under which configuration,
 * profile and presence data are read and written, grouped by area into nested classes. Every
 * member is a compile-time constant, so C# copies its value into each referencing assembly when
 * that assembly is built. Changing a value therefore means rebuilding all callers. Data saved
 * under the old string is also no longer matched by the new one. Several members in different
 * classes hold the same string; these are noted where they occur.
 */
using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// Each nested class, whether or not it is declared static, holds only constants. The classes
    /// therefore serve as name scopes, as in PropertyKey.SvrUri.SipProxy, and are never used for
    /// state.
    /// </summary>
    public static class PropertyKey
    {
        ///////////////// 系统配置文件属性名称
        public const string Version = "version";
        
        /// <summary>
        /// Hyphenated values such as "server-caps" sit beside PascalCase ones such as "SvrUriVer"
        /// and "SipServer". A lookup must use the exact constant, never a spelling derived from the
        /// member name.
        /// </summary>
        public class SvrUri
        {
            public const string SvrCaps = "server-caps";      // SvrUri的属性，从MsgParams获得，值为"NOT_VENDOR_SPECIFIC"或者"VENDER_SPECIFIC"
            public const string SvrVersion = "server-version";// SvrUri的属性，从MsgParams获得
            public const string SvrUriVer = "SvrUriVer";      // SvrUri的属性
            public const string SipServer = "SipServer";      // SvrUri属性

            // Sipc服务器
            public const string SipProxy = "sipc-proxy"; // String:SIP服务器地址
            public const string SipSslProxy = "sipc-ssl-proxy"; // String:SSLSIP服务器地址

            // URI
            public const string UriJ2meAdapter = "j2me-adapter";        // String:从导航服务器得到的:SIPC协议不允许接入时使用的URL
            public const string UriHttpTunnel = "http-tunnel";          // String:从导航服务器获得的SIPC HTTP隧道URL
            public const string UriPortal = "portal";                   // String:从导航服务器获得的Portal URL, 如果未配置且NavigatorServer是可用的, 就设置到NavigatorServer.portal中
            public const string UriGet = "get-uri";                     // String:从导航服务器获得的get-uri
            public const string UriSubSvc = "sub-service";              // String:From Navigator Server: 获得当前订购的服务列表
            public const string UriApplySubSvc = "apply-sub-service";   // String:From Navigator Server: 获得未订购的服务列表
            public const string UriSsiAppSignIn = "ssi-app-sign-in";    // String: SSI URI: 需要用户进行密码验证的情况下才必须需要的URL
            public const string UriSsiAppSignOut = "ssi-app-sign-out";  // String: SSI URI: 登出
            public const string UriGetPicCode = "get-pic-code";         // String: 到图片验证码的链接
            /// <summary>
            /// The member is named UriGetAdd, but the stored key is "get-ad"; search by the value
            /// when tracing where this entry is written.
            /// </summary>
            public const string UriGetAdd = "get-ad";                   // String: 照片墙广告

            // 获得终端关键数据的获取地址, NavigatorServer / "get-system-status"
            public const string UriGetSystemStatus = "get-system-status";
            // 初始化个人资料的地址, NavigatorServer / "set-personal-info" 替代"supplement-personal-information"
            public const string UriInitProfile = "set-personal-info";
            // 获取个人基本资料的地址，NavigatorServer / "get-personal-info"
            public const string UriGetPersonalInfo = "get-personal-info";
            // 获取VIP级别信息的地址, NavigatorServer / "get-general-info"
            public const string UriGetGeneralInfo = "get-general-info";
            // 获取个人资料中的扩展信息的地址, NavigatorServer / "get-personal-ext-info"
            public const string UriGetPersonalExInfo = "get-personal-ext-info";


            // 开通彩信类的增殖服务后，需要记录的URI
            public const string UriRecordShareContentOp = "record-share-content-op";   // NavigatorServer / "record-share-content-op"(彩信开通时)

            // matching portal
            public const string MatchingPortal = "matching-portal";//素材聊天URL

            // CRBT portal
            public const string CrbtPortal = "crbt-portal";
            public const string UriCrbtCommonAccess = "crbt-common-access";// crbt信息URI
            public const string UriSetToneInfo = "set-tone-info"; // 自行设置彩铃URI
            public const string UriGetSvcOrderStatus = "get-svc-order-status"; // 获取全网彩铃订购状态URI
            public const string UriGetTabInfo = "get-tab-info"; // 获取
            // 修改密码的URI
            public const string UriModifyPassword = "update-pwd";

            // 分组分类页面
            public const string GroupCategory = "group-category";
            // 分组介绍页面
            public const string GroupWebsite = "group-website";

            //stunserver
            public const string UriStun = "stun-urls";

            //EmailAdapter
            public const string EmailAadapter = "email-adapter";


        }

        // Filetransfer的配置项
        public class FileShareSetting
        {
            /// <summary>
            /// This class mixes PascalCase values (this one, OnceUploadSize, RelayMaxTryTime) with
            /// hyphenated ones (upload-share-content, max-share-content-size), so the member name
            /// alone does not show the stored key's style.
            /// </summary>
            public const string DefaultShareContentSavePath = "DefaultShareContentSavePath"; // 缺省保存路径 

            public const string RecordFinishUri = "RecordFinishUri";
            public const string BlockUploadUri = "upload-share-content";
            public const string RelayUploadUri = "relay-upload-share-content";
            public const string MaxShareContentSize = "max-share-content-size";//彩信中转上传地址（SQM授权）//普通授权彩信大小阀值是50K，sqm是1M
            /// <summary>
            /// Per their notes, OnceUploadSize, EveryBlockSizeWhenRelay and EveryBlockSizeWhenBlock
            /// are three separate byte counts. Setting one does not change the others.
            /// </summary>
            public const string OnceUploadSize = "OnceUploadSize"; // 一次上传的字节数
            public const string EveryBlockSizeWhenRelay="EveryBlockSizeWhenRelay";     // 中转操作时每次上传的字节数
            public const string EveryBlockSizeWhenBlock="EveryBlockSizeWhenBlock";     // 分块操作时每次上传的字节数
            /// <summary>
            /// The member is named MaxRelaySize, but the stored key is "MaxRelayShareContentSize".
            /// </summary>
            public const string MaxRelaySize = "MaxRelayShareContentSize";// Int 能够执行中转操作的阈值
            public const string MaxSizeWhenOffline = "offline-max-share-content-size";   // Int 对方离线的情况下的允许传输的彩信大小
            public const string MaxSizeWhenMultiConversation = "temp-group-max-share-content-size";// Int 对组会话中的彩信文件大小限制，应该改为与每个组的策略匹配
            public const string ForbiddenShareContentType = "forbidden-share-content-type";//Int 禁止的发送文件类型
            public const string RelayMaxTryTime = "RelayMaxTryTime";//从服务器请求上传彩信的次数
            public const string MaxShareContentCountOnOneDialog = "MaxShareContentCountOnOneDialog";// Int 每次会话的发送的彩信数量
            public const string BlockWhenLessThan = "BlockWhenLessThan";
        }
         
        /// <summary>
        /// These are short service keys. SvcNoCrbt holds "rbt", not "crbt", and SvcNoVer is the
        /// only PascalCase value in the class.
        /// </summary>
        public class SvcNo
        { 
            // 后台返回的服务号码的版本号，版本变更时从服务器获得
            public const string SvcNoVer = "SvcNoVer";

            public const string SvcNoSms = "sms";        // 短信托管
            public const string SvcNoMms = "mms";        // 彩信托管
            public const string SvcNoCrbt = "rbt";       // 彩铃
            public const string SvcNoIVR = "ivr";        // 语音会议
            public const string SvcNoHelpDesk = "help-desk";
        }

        public class HintsSetting
        {
            /// <summary>
            /// Holds the same string as SystemSetting.NN_Hints.
            /// </summary>
            public const string NN_Root = "hints";
            
            public const string UserBusy = "user-busy";
            public const string UserSms = "user-sms-status";
            public const string UserOffline = "user-offline";
            public const string ParticipantsNotOnline = "participants-not-online";
            public const string UserInBlacklist = "user-in-blacklist";
            public const string INotLogOn = "i-not-log-on";//自已没有登录
            public const string INotOnline = "i-not-online";//自己在线状态是离线
        }

        /// <summary>
        /// NN_Root holds the same string as SystemSetting.NN_ClientConfig. AN_Key, AN_Value and
        /// NN_Item ("key", "value", "item") are generic names, while the other NN_ constants are
        /// specific entry names. AN_Ver is "client-config-version".
        /// </summary>
        public class SysClientSetting
        {
            public const string AN_Key = "key";
            public const string AN_Value = "value";
            public const string NN_Item = "item";
            public const string NN_Root = "client-config";

            public const string AN_Ver = "client-config-version";
            public const string NN_SmsModeMainDes = "sms-mode-main-desc";      //短信离线主界面描述
            public const string NN_SmsModeInviteBuddy = "sms-mode-invite-buddy"; // 短信离线时邀请好友 
            public const string NN_SmsModeNoContactList = "sms-mode-no-contact-list";   // 短信离线通讯录为空
            public const string NN_OnlineNoBuddies = "online-no-buddies";       // 在线版本好友管理为空
            public const string NN_OnlineGardenDes = "online-garden-desc";      //在线版本花园
            public const string NN_MobileNoDist = "mobile-no-dist";
            public const string NN_FreeChargeDescUrl = "fee-charge-desc-url";
            public const string NN_InfoRedirectUrl = "info-redirect-url";
            public const string NN_IvrChargeDesc = "ivr-charge-desc";
            public const string NN_DailyMsgCount = "sysmsg-daily-display-count";
            public const string NN_GroupMeaningUrl = "group-meaning-url"; // 组功能页面链接
            public const string NN_CreateGroupUrl = "how-to-create-group-url"; // 创建组介绍页面
            public const string NN_FindGroupUrl = "how-to-find-group-url";   // 如何查找组介绍
            public const string NN_ResponsibilityDeclUrl = "no-responsibility-declaration-url";  // 创建组的条款页面
            public const string NN_ScoreFaqUurl = "score-faq-url";
        }

        public class TipWindowSetting
        {
            public const string NN_Root = "TipWindowSetting";
            public const string OnlineNotify = "OnlineNotify"; // bool - 联系人上线提示
            public const string NoOnlineNotifyWhenBusy = "NoOnlineNotifyWhenBusy"; // bool - 忙碌时不上线提示
            public const string NewMessageNotify = "NewMessageNotify"; // bool - 新消息提示
            public const string NoMessageNotifyWhenBusy = "NoMessageNotifyWhenBusy"; // bool - 忙碌时不新消息提示
        }
       
        // NetwordSetting在固定的配置文件中
        public class NetworkSetting
        {
            /// <summary>
            /// Only a root name is defined in this class; it holds no individual network keys.
            /// </summary>
            public const string NN_Root = "NetworkSetting";
        }
        
        /// <summary>
        /// AwayOnIdle and AwayOnIdleMinutes, and likewise OfflineOnIdle and OfflineOnIdleHours,
        /// share a prefix but are separate keys, so each must be read and written on its own.
        /// </summary>
        public class SensorSetting
        {
            public const string NN_Root = "SensorSetting";
            public const string AwayOnIdle = "AwayOnIdle";
            public const string AwayOnIdleMinutes = "AwayOnIdleMinutes";
            public const string AwayOnScreenSaver = "AwayOnScreenSaver";
            public const string OfflineOnIdle = "OfflineOnIdle";
            public const string OfflineOnIdleHours = "OfflineOnIdleHours";
            public const string BusyOnFullScreen = "BusyOnFullScreen";
        }
        
        /// <summary>
        /// HotKey, HotKeyHide, HotKeyShowMainwindow and HotKeyHideMainwindow are four distinct
        /// strings, and HotKeyInUse is a fifth.
        /// </summary>
        public class MainWindowSetting 
        {
            public const string NN_Root = "MainWindowSetting";

            public const string HotKeyInUse = "HotKeyInUse";//当前使用的热键
            public const string HotKey = "HotKey"; // 弹出热键
            public const string HotKeyHide = "HotKeyHide"; // 隐藏热键
            public const string GroupByMode = "GroupByMode"; // 当前分组方式
            public const string DisplayMode = "DisplayMode";
            public const string ContactIconMode = "ContactIconMode"; // 当前联系人图标显示方式
            public const string ShowRealName = "ShowRealName"; // 显示联系人备注名字
            public const string ShowOnlineContactOnly = "ShowOnlineContactOnly"; // 仅显示在线联系人
            public const string ShowDetails = "ShowDetails"; // 显示联系人的状态
            public const string ShowMoreDetails = "ShowMoreDetails"; // 显示联系人状态附属内容
            public const string TopMost = "TopMost"; // 窗口总在最前
            public const string HotKeyShowMainwindow = "HotKeyShowMainwindow"; // 弹出快捷键
            public const string HotKeyHideMainwindow = "HotKeyHideMainwindow"; // 隐藏快捷键
            public const string AutoPopup = "AutoPopup"; // 未登录时，登录对话框自动弹出
            public const string AutoHide = "AutoHide"; // 未登录时，登录对话框自动隐藏
            public const string AutoHideSeconds = "AutoHideSeconds"; // 隐藏等待时间
            /// <summary>
            /// LastX, LastY, LastWidth and LastHeight use the same strings as in
            /// ConversationSetting, so the key alone does not say which window a value belongs to.
            /// </summary>
            public const string LastX = "LastX";
            public const string LastY = "LastY";
            public const string LastWidth = "LastWidth";
            public const string LastHeight = "LastHeight";
            public const string TreeExpandStatus = "TreeExpandStatus";
            public const string ShowMouseTrails="ShowMouseTrails";
        }
        
        //会话窗口配置,保存在固定配置文件中
        public class ConversationSetting
        {
            /// <summary>
            /// SaveMessages is the only hyphenated value in this class ("save-message"); all the
            /// others are PascalCase.
            /// </summary>
            public const string NN_Root = "ConversationSetting";
            public const string ShowLatestMessages = "ShowLatestMessages"; // 会话窗口显示当日消息
            public const string SaveMessages = "save-message"; // 保存消息开关
            public const string EnterToSend = "EnterToSend";
            public const string Font = "Font";
            public const string AutoReplyIndex = "AutoReplyIndex";
            public const string AutoReplyEnabled = "AutoReplyEnabled";

            public const string MessageToSMS = "MessageToSMS";
            public const string ShowTimestampEveryMsg = "ShowTimestampEveryMsg";
            public const string NewLineInterval = "NewLineInterval";


            // 窗体布局信息
            public const string LastX = "LastX";
            public const string LastY = "LastY";
            public const string LastWidth = "LastWidth";
            public const string LastHeight = "LastHeight";
            /// <summary>
            /// Only the conversation window has this input-area key; MainWindowSetting has none
            /// like it.
            /// </summary>
            public const string LastInputAreaHeight = "LastInputAreaHeight";
            public const string ShowPortrait = "ShowPortrait";

            // 聊天记录保存路径
            public const string DefaultMsgDir = "DefaultMsgDir"; // WIndowsUserConfig

            // 截屏方式
            public const string PrintScreenType = "PrintScreenType";  // WIndowsUserConfig
            public const string CurrentPortraitFileInfo = "CurrentPortraitFileInfo";

            // 会话窗体状态
            public const string WindowState = "WindowState";
            public const string GroupWindowState = "GroupWindowState";

            // 组详细信息显示状态
            public const string ShowPersonalGroupDetail = "ShowPersonalGroupDetail";
        }

        // 声音设置
        public class SoundSetting
        {
            /// <summary>
            /// SoundEnabled stands above the four specific switches (Online, Msg, Sys, Ludge), and
            /// each of those pairs by name with one of the four Notify keys below.
            /// </summary>
            public const string NN_Root = "SoundSetting";
            public const string SoundEnabled = "SoundEnabled"; // 所有声音
            public const string OnlineEnabled = "OnlineEnabled"; // 是否开启上线提醒
            public const string MsgEnabled = "MsgEnabled"; // 是否开启消息声音
            public const string SysEnabled = "SysEnabled"; // 是否开通系统声音
            public const string LudgeEnabled = "LudgeEnabled"; // 是否开启抖一下声音
            /// <summary>
            /// The value carries a "Sound" prefix that the member name lacks. It therefore differs
            /// from TipWindowSetting.OnlineNotify ("OnlineNotify") and ContactInfo.OnlineNotify
            /// ("online-notify"), even though all three members share one name.
            /// </summary>
            public const string OnlineNotify = "SoundOnlineNotify";
            public const string MsgNotify = "SoundMsgNotify";
            public const string SysNotify = "SoundSysNotify";
            public const string LudgeNotify = "SoundLudgeNotify";
        }

        // 历史记录搜索配置
        public class MsgHistorySetting
        {
            /// <summary>
            /// Two hyphenated URI names come first, followed by two PascalCase display settings.
            /// </summary>
            public const string UriDelMsgHistory = "delete-msg-history";
            public const string UriQueryMsgHistory = "query-msg-history";
            public const string MsgHistoryPageSize = "MsgHistoryPageSize";
            public const string MsgHistoryColor = "MsgHistoryColor";
        }

        // Windows用户的本地配置
        public class WindowsUserSetting
        {
            /// <summary>
            /// This is the only key in this class. Other entries noted as WindowsUserConfig, such
            /// as DefaultMsgDir and PrintScreenType, are declared in ConversationSetting.
            /// </summary>
            public const string AutoStart = "AutoStart";
        }

        // 短信发送规则配置项
        public class SmsSetting
        {
            public const string NoSmsLogedOut = "NoSmsLogedOut";    // 十分钟未登录，不再发送短信
            public const string NoSmsHours = "NoSmsHours";      // 不发短信时间,长度为4
            public const string NoSmsSetTime = "NoSmsSetTime";
        }
        
        // 本地固定配置--运营商配置,通过编译参数确定编译哪个运营商的基地版
        public class CarrierSetting
        {
            public const string AdWord = "AdWord";        // 界面上的提示字样
            public const string CarrierShortName = "CarrierShortName";    // 运营商中文简称
            public const string CarrierFullName = "CarrierFullName";    // 运营商中文全称
            public const string CarrierEnglishName = "CarrierEnglishName"; // 运营商英文名称
            public const string ImpsServiceLocalName = "ImpsServiceLocalName"; // 业务的本地化名称
            public const string ImpsServiceEnglishName = "ImpsServiceEnglishName"; // 业务的英文名称
            /// <summary>
            /// Per its note, the value is a '|'-separated list; for example, a stored "A|B" splits
            /// on '|' into two languages.
            /// </summary>
            public const string SupportedLanguages = "SupportedLanguages";  // 支持的语言种类，以|分割
            public const string MatchSubscribeNeeded = "MatchSubscribeNeeded";  // 素材聊天开通是否需要订购，true
            public const string MatchServiceEnabled = "MatchServiceEnabled";  // 是否开通素材聊天，true
            public const string SupportOtherCarrier = "SupportOtherCarrier";   // 是否支持跨运营商发送短信,true
            public const string SupportFederation = "SupportFederation";// 是否支持跨域,true
            /// <summary>
            /// Holds the same string as the top-level PropertyKey.Version ("version"), while
            /// FixedClientSetting.Version is "Version" with a capital V. A case-sensitive lookup
            /// treats these as different keys.
            /// </summary>
            public const string Version = "version";
        }

        /// <summary>
        /// 固定客户端配置
        /// </summary>
        public class FixedClientSetting
        {
            /// <summary>
            /// Holds the same string, "Navigator", as SystemSetting.Navigator, so the two names
            /// refer to one key.
            /// </summary>
            public const string NavigatorServerUri = "Navigator";
            public const string DefaultLanguage = "DefaultLanguage";
            public const string DebugEdtion = "DebugEdtion";
            public const string SupportGalrotro = "SupportGalrotro";
            public const string TraceEnabled = "TraceEnabled";
            public const string ShowChatTime = "ShowChatTime";
            public const string Version = "Version";
            public const string BuildDate = "BuildDate";

            public const string SelfServiceUrl = "SelfServiceUrl"; //新版自服务URI，webpages != ""时使用

            /// <summary>
            /// The Debug_ keys keep that prefix in their values. DebugEdtion has no underscore in
            /// either name or value, while DebugMobileEmailCheckInterval drops the underscore in
            /// its name but keeps it in its value "Debug_MobileEmailCheckInterval". Copy the value,
            /// not the name.
            /// </summary>
            public const string Debug_TestHttpConnection = "Debug_TestHttpConnection";
            public const string Debug_LiveUpdateSwitch = "Debug_LiveUpdateSwitch";
            public const string Debug_LiveUpdateUrl = "Debug_LiveUpdateUrl";
            
            // 定时器
            public const string HTKeepAliveInterval = "HTKeepAliveInterval";

            // HT链接控制
            public const string HTMode = "HTMode";
            public const string Debug_STUNServerUrl = "Debug_STUNServerUrl";
            public const string HelpPage = "HelpPage";
            public const string TestConnectionUrl = "TestConnectionUrl";
            public const string LoggerArgs = "LoggerArgs";
            public const string ChangePasswordNo = "ChangePasswordNo";

            /// <summary>
            /// 网络连接类型(用来区分使用的服务器)
            /// </summary>
            public const string LinkType = "LinkType";
            public const string Branch = "Branch";
            public const string SingleInstance = "SingleInstance";

            /// <summary>
            /// 双向邮箱使用
            /// </summary>
            public const string DebugMobileEmailCheckInterval = "Debug_MobileEmailCheckInterval";

            /// <summary>
            /// Shares its name with the ShareContentType flags enum but is only the key string
            /// "ShareContentType".
            /// </summary>
            public const string ShareContentType = "ShareContentType";
        }

        public class SkingSetting
        {
            public const string SkinName = "SkinName";
        }

        ///////////////// 联系人配置项
        // 联系人的一些属性
        public static class ContactInfo
        {
            /// <summary>
            /// AddContactTime and AddBuddyTime carry the same note but are different strings, so a
            /// value saved under one is not read under the other.
            /// </summary>
            public const string AddContactTime = "AddContactTime"; // Int: Client本地配置,添加联系人时间
            public const string AddBuddyTime = "AddBuddyTime";             // Int: Client本地配置,添加联系人时间
            public const string AcceptAddBuddyTime = "AcceptAddBuddyTime"; // Int: Client本地配置,接受添加时间
            public const string LastChatTime = "LastChatTime"; // Int: Client本地配置,最近聊天时间
            public const string LocalName = "local-name";     // String: SubscribeUserList.xml文件提供的对该联系人的备注名字
            public const string TotalChatCount = "TotalChatCount"; // Int: Client本地配置，总聊天次数
            public const string ContactFrequency = "ContactFrequency";      // Int: ContactOrderType.Frequency,根据交谈记录数排序

            /// <summary>
            /// ContactName, ContactNameAbbr and ContactFlag are PascalCase like the time and count
            /// keys above, unlike the hyphenated LocalName and OnlineNotify.
            /// </summary>
            public const string ContactName = "ContactName";
            public const string ContactNameAbbr = "ContactNameAbbr";
            public const string ContactFlag = "ContactFlag"; // 联系人标志

            // SubscribeUserList项

            // 所有类型共有的字段
            public const string OnlineNotify = "online-notify";// online-notify:true/false
            /// <summary>
            /// The value "Provision" differs from PersonalInfo.Provisioning ("provisioning").
            /// </summary>
            public const string Provision = "Provision";
        }

        ///////////////// 个人资料
        // 注意:如果有些字段属于Presence,应该添加到Presence相应的字段
        public static class PersonalInfo
        {
            // 个人配置
            public const string Sid = "sid"; // 通知消息获得
            public const string Uri = "uri"; // 生成的，与sid在SidAdapter中匹配
            /// <summary>
            /// In this first group only Sid and Uri are lower-case; the rest are PascalCase. Every
            /// key from Name onward is lower-case and hyphenated.
            /// </summary>
            public const string NameAbbr = "NameAbbr"; // Client生成的全拼音(不带空白)
            public const string NicknameAbbr = "NicknameAbbr"; // Client生成的全拼音(不带空白)
            public const string MobileNo = "MobileNo";
            public const string MobileType = "MobileType"; // 手机类型
            public const string Age = "Age"; // Server只在Query的时候返回Age,如果没有输入生日，这个值为0
            /// <summary>
            /// Portrait, PortraitMedium and PortraitSmall are three keys for three sizes, separate
            /// from PortraitCrc ("portrait-crc") further down.
            /// </summary>
            public const string Portrait = "Portrait"; // 大图像(原始图像)
            public const string PortraitMedium = "PortraitMedium"; // 头像普通大小
            public const string PortraitSmall = "PortraitSmall"; // 头像彪悍小
            public const string DisplayName = "DisplayName"; // 查询得到，用于对话显示

            // 基本属性
            public const string Name = "name";
            public const string Nickname = "nickname";
            /// <summary>
            /// MoodPhrase and Impresa both hold "impresa", so they name the same key.
            /// Presence.MoodPhrase is a different string, "MoodPhrase".
            /// </summary>
            public const string MoodPhrase = "impresa";
            /// <summary>
            /// MobileNo ("MobileNo") and Mobile_No ("mobile-no") are two separate keys for the
            /// mobile number.
            /// </summary>
            public const string Mobile_No = "mobile-no";

            // 黄页属性
            public const string Gender = "gender";
            public const string BirthDate = "birth-date";
            public const string Nationality = "nation";
            public const string Province = "province";
            public const string Provisioning = "provisioning";
            public const string City = "city";
            /// <summary>
            /// Email ("email") is separate from the four *-email keys below, of which PrimaryEmail
            /// is one.
            /// </summary>
            public const string Email = "email";

            // IM属性
            public const string LunarAnimal = "lunar-animal";
            public const string Horoscope = "horoscope";
            public const string BloodType = "blood-type";
            public const string Occupation = "occupation";
            public const string Interest = "interest";
            public const string Impresa = "impresa";

            // 手机属性
            public const string HomePhone = "home-phone";
            public const string WorkPhone = "work-phone";
            public const string OtherPhone = "other-phone";

            public const string PersonalEmail = "personal-email";
            public const string WorkEmail = "work-email";
            public const string OtherEmail = "other-email";
            public const string PrimaryEmail = "primary-email";
            public const string MobileMailAlias = "alias";
            // 商务属性
            public const string Company = "company";
            public const string CompanyWebsite = "company-website";
            public const string JobTitle = "job-title";

            // 新增属性
            public const string PortraitCrc = "portrait-crc";
            public const string IvrEnabled = "ivr-enabled";//ivr功能开通状态，开通-true，没开通-false;KEY不存在-为老彩号

            /// <summary>
            /// Notes maps to "profile", not to "notes".
            /// </summary>
            public const string Notes = "profile";
            // 用于判断生日是否有有效值，sid为"00000000”，birth-date=""，bost-date-valid="false”时无效，否则有效
            public const string IsBirthdayValid = "birthday-valid";
            
            // 用于保存原始的积分级别，用于原始的送VIP使用
            public const string ScoreLevel = "score-level";
 
        }

        // Contact, Buddy, Group, Myselft都有的，可以从PreseneceReport.Presence, OLIPresence得到
        public static class Presence
        {
            /// <summary>
            /// Text's value is "desc". MoodPhrase and ExtInfo are the only PascalCase values in
            /// this class.
            /// </summary>
            public const string Value = "value";            // int : Enum.Parse(typeof(MainPresence), 字符串)=MainPresence
            public const string Text = "desc";              // String WPA,WEL的Presence的描述内容
            public const string MoodPhrase = "MoodPhrase"; // String PresenceServer返回的签名档，个性签名，可能与"desc"或者"impresa"一致, Presence.Text
            public const string DeviceType = "device-type"; // String WEL将查询Sid返回的DevType作为该项的值
            public const string DeviceCaps = "device-caps"; // String WEL将查询Sid返回的DevType作为该项的值
            public const string DeviceId = "device-id";     // String
            /// <summary>
            /// Holds the same string, "ExtInfo", as UserSetting.ExtInfo.
            /// </summary>
            public const string ExtInfo = "ExtInfo";        // String 

            public const string SmsStatus = "sms";          // ShortPresence: 短信状态
            public const string Listening = "listening";   // ShortPresence: 彩铃状态,请在手机端通过PresenceApplication.SetPresence操作将该状态设置为true
            public const string Meeting = "meeting";       // ShortPresence: 飞信会议状态
            public const string Location = "location";     // ShortPresence: 位置

            // #以下是从ShortPresence得到的状态
            public const string PhoneStatus = "mobile-device-status"; // Int:手机状态0表示关机,1表示开机
            public const string ColorRbt = "ring-back-tone";      // RingBackTone专有色铃设置

            public const string CrbtToBuddy = "crbt-to-buddy";            // 用户XX对我彩铃设置状态  没用
            public const string CrbtToMe = "crbt-to-me";       // 我对用户XX彩铃设置状态状态
            public const string ShowCrbtToBuddyText = "show-crbt-to-buddy-text";   // 显示XX的彩铃设置	
        }

        ///////////////// 积分等级的阀值，免费积分也会使用
        public static class ScoreInfo
        {
            /// <summary>
            /// Both bounds are inclusive, so valid levels run from 0 to 27, which is 28 levels. A
            /// range check reads level &gt;= MinScoreLevel &amp;&amp; level &lt;= MaxScoreLevel.
            /// </summary>
            public const int MaxScoreLevel = 27;// 最大级别是27
            public const int MinScoreLevel = 0;// 最小级别是0
        }

        ///////////////// PresenceSharePortalURI
        // 存储从服务器获得的公共配置内容
        public static class SystemSetting
        {
            public const string NN_Root = "SystemSetting";
            public const string NN_ServiceNo = "service-no";    // 服务器上配置的目的号码
            public const string NN_Parameters = "parameters";
            public const string NN_Servers = "servers";
            public const string NN_HttpApplications = "http-applications";
            public const string NN_Hints = "hints";
            public const string NN_ClientConfig="client-config" ;

            // 全网参数
            public const string Navigator = "Navigator";    // Navigator Server地址
            /// <summary>
            /// ClientVersion and Domain are PascalCase like Navigator, unlike the hyphenated server
            /// limits that follow.
            /// </summary>
            public const string ClientVersion = "ClientVersion"; // Client版本是按照版本号指定的,根据该字段，从服务器获取新的下载地址, 底层使用的默认终端类型，Parameters.xml
            public const string Domain = "Domain";           // IMPS SIP Domain
            public const string MaxBuddyNum = "max-buddies"; // 服务器能够容纳的联系人上限,KEY不存在-不限（代理商、定制终端可能为不限）
            public const string MaxBlackList = "max-blacklist";// 服务器能够容纳的黑名单上限,KEY不存在-不限（代理商、定制终端可能为不限）
            public const string MaxChatFriendNum = "max-chat-buddies"; // KEY不存在-不限（代理商、定制终端可能为不限）
            public const string MaxGroupNum = "max-buddy-list";   // KEY不存在-不限（代理商、定制终端可能为不限）
            public const string MaxMsgLenOnline = "max-msg-length";    // 在线短信的长度限制,KEY不存在无限制
            public const string MaxMsgLenSmsOnline = "max-sms-length";    //KEY不存在无限制
            public const string MaxSmsNumPerMsg = "max-msg-convert-sms"; // 一条消息允许转换成短信的段数上限,KEY不存在-不限
            public const string MaxUnicodeSmsLen = "max-sms-unicode"; // 最大unicode长度限制
            public const string BatchSmsMaxReceivers = "batch-sms-max-receivers";
            public const string MaxEmotionPicSize = "max-emotion-pic-size";
            public const string MaxEmotionPicRect = "max-emotion-pic-rect";
            public const string GroupCategoryVersion = "groupcategory-version";
            public const string MaxSuperadminCount = "max-superadmin-count"; // 组的超级管理员人数
            public const string MaxJoingroupCount = "max-joingroup-count";   // 最多加入的组数
            public const string MaxGroupadminCount = "max-groupadmin-count"; // 组管理员的人数 
            public const string MaxGroupuserCount = "max-groupuser-count"; // 组的最大人数
            public const string MaxJoinGroupInviteCount = "max-joingroup-invite-count"; // 最多能邀请对话中的人加入组  
            public const string MaxDailySMSTime = "max-daily-sms-time"; // 每日允许的最大短信数量
            public const string MaxMonthSMSTime = "max-month-sms-time"; // 每月允许的最大短信数量

            // searchgroup-pagesize
            public const string SearchGroupPageSize = "searchgroup-pagesize"; // 查询组时，其搜索结果的每页数量

            // 多方通话最大参与人数
            public const string MaxNumForIVR = "max-ivr-participants";
            public const string TimeoutForIVRInvite = "ivr-invite-timeout";

            // portrait-file-type
            public const string PortraitFileType = "portrait-file-type";

            // 头像信息
            public const string UriDelPortrait = "del-portrait";
            /// <summary>
            /// UriSetPortrait and UriUploadPortrait (below) both hold "set-portrait", so they read
            /// the same entry.
            /// </summary>
            public const string UriSetPortrait = "set-portrait";
            public const string UriDownloadPortrait = "get-portrait";

            // EMoji替代方案
            public const string UriCheckEmotion = "check-emotion-pic-url";
            /// <summary>
            /// UriCheckEmotion, UriSetEmotion and UriGetEmotion differ only by the verb at the
            /// start of their values.
            /// </summary>
            public const string UriSetEmotion = "set-emotion-pic-url";
            public const string UriGetEmotion = "get-emotion-pic-url";

            // 单头像上传地址
            public const string UriUploadPortrait = "set-portrait";


            // 头像上传配置项
            public const string MaxPortraitUnit = "MaxPortraitUnit"; // 每次头像上传单元的大小
            /// <summary>
            /// MaxPortraitUnit and MaxPortraitContentLength are separate limits. Per their notes,
            /// one is the size of each upload unit and the other is the supported file size.
            /// </summary>
            public const string MaxPortraitContentLength = "MaxPortraitContentLength"; // Int 支持的上传文件大小

            // 版本变化相关的配置信息
            public const string ParamsVerion = "ParamsVerion";  // SystemSetting.Parameters.version
            /// <summary>
            /// ParamsVerion, HttpAppUriVerion and HintsVer are stored under exactly the strings
            /// shown, each tied by its note to one SystemSetting section's version.
            /// </summary>
            public const string HttpAppUriVerion = "HttpAppUriVerion"; // SystemSetting.HttpApplications.version
            public const string HintsVer = "HintsVer"; // SystemSetting.Hints.version

            // 第一次添加的联系人认定为新添加的有效期配置项
            public const string NewBuddyTextDays = "NewBuddyTextDays";
        }

        ///////////////// 客户自定义信息
        public static class UserSetting
        {

            /// <summary>
            /// AN_Experience, AN_SaveMms and NN_CustomConfig are lower-case ("experience",
            /// "save-mms", "custom-config"); every other key in this class is PascalCase.
            /// </summary>
            public const string AN_Experience = "experience";
            public const string AN_SaveMms = "save-mms";

            public const string NN_CustomConfig = "custom-config";

            // 配置版本
            public const string CfgVerion = "CfgVersion";
            /// <summary>
            /// CfgVerion stores "CfgVersion", while CustomCfgVerion stores "CustomCfgVerion". The
            /// two values are spelled differently, so neither can be formed from the other by
            /// adding a prefix.
            /// </summary>
            public const string CustomCfgVerion = "CustomCfgVerion"; // custom-config

            // 各元素的公共键
            public const string Value = "Value";

            /// <summary>
            /// Per its note, Value ("Value") is the common key for these elements. It differs in
            /// case from SysClientSetting.AN_Value ("value").
            /// </summary>
            public const string MoodPhrases = "MoodPhrases";
            public const string CustomerPresences = "CustomerPresences";
            public const string AutoReplies = "AutoReplies";
            public const string ExtInfo = "ExtInfo";
            public const string Phrases = "Phrases";

            #region 暂时不使用的配置项
            public const string JionExperienceImprovement = "JionExperienceImprovement";
            #endregion


            public const string StoreMsgAtServer = "StoreMsgAtServer";

            /// <summary>
            /// MainWindowSetting, SensorSetting and ConversationSetting hold the same strings as
            /// the NN_Root constants of the classes with those names.
            /// </summary>
            public const string MainWindowSetting = "MainWindowSetting";
            public const string TipWinodwSetting = "TipWinodwSetting";
            public const string SensorSetting = "SensorSetting";

            public const string ConversationSetting = "ConversationSetting";

            #region 暂时不使用的配置项
            public const string LongSMSSetting = "LongSMSSetting";
            #endregion

            // 隐藏项
            public const string HiddenTab = "HiddenTab"; // 1:程序设置（显示）System 2:系统选项（QQ、Gtalk、Mail、Blog） 3:识图写信（显示）ShiTu 4:增值服务（显示）Valueadded 5:全网彩铃（显示）FullColorRing
            public const string HiddenBanner = "HiddenBanner"; // 0:网页区域（终端软件的显示） 1:素材聊天区;2:与好友发送文件; 3:服务号发送文件
            public const string HiddenMsgType = "HiddenMsgType"; // 0:素材聊天 1:群发短信 2:与好友发送文件 3:服务号发送文件  7:贴图 
            public const string ColorSetting = "ColorSetting"; // int 颜色数字，如果不存在，认为参数=16777215，即黑色
        }
    }
}
