#pragma warning disable 1591

namespace Imps.Client.Resource
{
    /// <summary>
    /// Being static, the class cannot be instantiated, and every field and nested class inside must
    /// be static. Top-level fields cover the login buttons, the contact-list and tools menus, and
    /// general result messages for adding and removing buddies, login and service subscription.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// Both login buttons put two ASCII spaces between their two characters, whereas
        /// Common.btnCancel has none, so the same word takes different widths depending on which
        /// field a form reads.
        /// </summary>
        public static readonly string EP_BtnCancel = "取  消";
        public static readonly string EP_BtnLogin = "登  录";
        /// <summary>
        /// Messages for failing to read the add-buddy history, and for acting on a contact who is
        /// not a buddy or not a mobile buddy.
        /// </summary>
        public static readonly string GetAddBuddyHistoryFailed = "获取添加好友历史失败";
        public static readonly string MesContactIsNotBuddy = "当前联系人不是好友";
        public static readonly string MesContactIsNotMobileBuddy = "当前联系人不是手机好友";
        /// <summary>
        /// In menu text an ampersand marks the next character as the item's access key: WinForms
        /// menus hide the '&amp;' and underline the letter after it, so "添加好友(&amp;A)..." shows an
        /// underlined A in its parentheses.
        /// </summary>
        public static readonly string MI_CL_AddContact = "添加好友(&A)...";
        public static readonly string MI_CL_AddGroup = "添加组(&G)...";
        public static readonly string MI_CL_DelContact = "删除好友(&D)";
        public static readonly string MI_CL_DelGroup = "删除组(&R)";
        public static readonly string MI_CL_EditContact = "编辑好友(&E)";
        public static readonly string MI_CL_Export = "导出好友列表(&X)...";
        public static readonly string MI_CL_Import = "导入好友列表(&I)...";
        public static readonly string MI_CL_InviteIIC = "邀请好友开通飞信(&V)...";
        /// <summary>
        /// MI_CL_Sort is the caption of the submenu that chooses how the buddy list is displayed;
        /// MI_ContactList is the caption of the top-level buddy menu.
        /// </summary>
        public static readonly string MI_CL_Sort = "好友列表显示方式(&D)";
        public static readonly string MI_ContactList = "好友(&C)";
        /// <summary>
        /// These items carry their own access key in parentheses after the words, so the key letter
        /// stays the same even though the visible words are Chinese.
        /// </summary>
        public static readonly string MI_Feike = "我的飞客(&M)...";
        public static readonly string MI_File_Contacts = "群发文件(&F)...";
        public static readonly string MI_Group_Create = "创建群(&R)...";
        public static readonly string MI_Group_Search = "搜索群(&A)...";
        public static readonly string MI_IM_Contacts = "多人会话(&I)...";
        public static readonly string MI_Ivr_Contacts = "多人手机语聊(&V)...";
        /// <summary>
        /// The two matching entries differ only in wording and access key: conditional matching
        /// uses C and random matching uses M.
        /// </summary>
        public static readonly string MI_Match_C = "条件速配(&C)";
        public static readonly string MI_Match_R = "随机速配(&M)";
        public static readonly string MI_MobileMailBox = "手机邮箱(&M)...";
        /// <summary>
        /// The two send-to-myself items open file and SMS sending aimed at the user's own phone.
        /// </summary>
        public static readonly string MI_SendFileToMe = "给自己手机发送文件(&L)...";
        public static readonly string MI_SendSmsToMe = "给自己发送短信(&E)...";
        public static readonly string MI_SMS_Contacts = "群发短信(&S)...";
        /// <summary>
        /// The numbers in these three names are part of the identifiers only. The texts say, in
        /// order, that the request from the other side was already handled, that the buddy list is
        /// at its maximum size, and that the other side has not opened the service.
        /// </summary>
        public static readonly string MsgAddBuddy403 = "您已经处理了对方的添加好友请求。";
        public static readonly string MsgAddBuddy520 = "您的好友列表已经达到最大好友数";
        public static readonly string MsgAddBuddy522 = "对方尚未开通Fetion服务。";
        /// <summary>
        /// Separate "already a buddy" texts exist for ordinary and mobile buddies; the mobile one
        /// is a few fields further on.
        /// </summary>
        public static readonly string MsgAddBuddyAlreadyExist = "您所要添加的好友已在您的好友中。";
        public static readonly string MsgAddBuddyByMobileFailed = "通过手机号添加好友失败。";
        public static readonly string MsgAddBuddyFailed = "添加好友失败。";
        /// <summary>
        /// Blacklist, unprovisioned and rate-limited cases each get their own add-buddy message
        /// instead of the generic MsgAddBuddyFailed.
        /// </summary>
        public static readonly string MsgAddBuddyInBlackList = "您要添加的好友在黑名单中，不能添加";
        public static readonly string MsgAddBuddyNotProvisioning = "您所要添加的好友尚未开通服务";
        public static readonly string MsgAddBuddyTooMuch = "您的请求过于频繁";
        public static readonly string MsgAddMobileBuddyAlreadyExist = "您所要添加的手机好友已在您的手机好友中。";
        public static readonly string MsgAddMobileBuddyFailed = "添加手机好友失败";
        /// <summary>
        /// MsgAddBuddy520 and this field both describe a full buddy list in different wording;
        /// which one shows depends on the code that picks the field.
        /// </summary>
        public static readonly string MsgAddMobileBuddyLimitExceeded = "您好友列表中的好友数已经达到所允许的好友数上限。";
        /// <summary>
        /// Shown when an input accepts only letters, digits and symbols, meaning no Chinese or
        /// other non-ASCII characters.
        /// </summary>
        public static readonly string MsgAsciiOnly = "只允许输入字母、数字和符号等！";
        public static readonly string MsgBadRequest = "请求格式错误。";
        public static readonly string MsgBuddyAlreadyOpenIIC = "对方已经开通Fetion服务！";
        public static readonly string MsgContactInContactGroup = "该联系人已在联系人组中。";
        public static readonly string MsgContactNotExist = "不存在该用户。";
        public static readonly string MsgContactNotFound = "没有找到该联系人。";
        public static readonly string MsgContactOrGroupNotExist = "用户或用户组不存在。";
        public static readonly string MsgContactTypeCannotModifyContactGroup = "此种类型的联系人不能对所属联系组进行修改。";
        public static readonly string MsgDeleteBuddyFailed = "删除好友失败！";
        public static readonly string MsgDeleteChatFriendFailed = "删除聊友失败！";
        public static readonly string MsgDeleteMobileBuddyFailed = "删除手机好友失败！";
        /// <summary>
        /// The single placeholder receives the support phone number to call, and the \r\n pair
        /// splits the message box text into an apology line and a help line.
        /// </summary>
        public static readonly string MsgExceptionPattern = "非常抱歉，Fetion遇到未知错误。\r\n请点击帮助按钮，或者拨打{0}寻求中国移动客服支持。";
        public static readonly string MsgInvalidMobileNo = "错误的手机号！";
        public static readonly string MsgInvalidUri = "错误的用户标识！";
        /// <summary>
        /// MsgLogin500 and MsgSipRespInternalServerError hold identical text but are separate
        /// fields, so changing one leaves the other as it is.
        /// </summary>
        public static readonly string MsgLogin400 = "请求格式错误！";
        public static readonly string MsgLogin500 = "服务器内部错误，请稍后重试！";
        public static readonly string MsgLoginConnectFailure = "连接服务器失败！";
        public static readonly string MsgLoginFailed = "登录失败！";
        /// <summary>
        /// Filled with one value, the error code. For example,
        /// string.Format(MsgLoginFailedWithCode, 401) gives "很抱歉，您当前无法登录。错误码：401", with the
        /// full-width colon kept before the number.
        /// </summary>
        public static readonly string MsgLoginFailedWithCode = "很抱歉，您当前无法登录。错误码：{0}";
        /// <summary>
        /// These two login messages cover a user who has not opened the service and one whose
        /// service is closed or suspended.
        /// </summary>
        public static readonly string MsgLoginNotIicUser = "您尚未开通服务！";
        public static readonly string MsgLoginServiceClosed = "您已经关闭服务或者服务已暂停！";
        public static readonly string MsgLoginTimeout = "登录超时！";
        public static readonly string MsgMoibleNoNotExist = "您所输入的手机号不存在。";
        public static readonly string MsgOperationError = "操作失败！";
        public static readonly string MsgSidNotExist = "您所输入的Fetion号不存在。";
        public static readonly string MsgSipRespInternalServerError = "服务器内部错误，请稍后重试！";
        /// <summary>
        /// The four subscribe and unsubscribe patterns each take a service name and keep a space on
        /// each side of {0}. For example, string.Format(MsgSubscribeServiceError_Failed,
        /// Services.ServiceName_FriendMatching) gives "订购 速配交友 服务失败！".
        /// </summary>
        public static readonly string MsgSubscribeServiceError_Failed = "订购 {0} 服务失败！";
        public static readonly string MsgSubscribeServiceError_HasSubscribed = "您已经订购过 {0} 服务了！";
        public static readonly string MsgUnknownError = "未知错误！";
        public static readonly string MsgUnsubscribeServiceError_Failed = "退订 {0} 服务失败！";
        public static readonly string MsgUnsubscribeServiceError_NotSubscribe = "您还没有订购 {0} 服务了！";
        /// <summary>
        /// Shown when a reply from the server does not arrive in time, as distinct from
        /// MsgLoginTimeout, which covers login only.
        /// </summary>
        public static readonly string MsgWaitResponseTimeout = "与服务器联系超时！";


        /// <summary>
        /// Text for the about box. Every field except lnkCopyright takes one value through {0}.
        /// </summary>
        public static class AboutMe
        {
            /// <summary>
            /// formTitle ends with a space after {0}, so a formatted title carries one trailing
            /// space.
            /// </summary>
            public static readonly string formTitle = "关于 {0} ";
            public static readonly string lbBuildDate = "编译日期： {0}";
            /// <summary>
            /// lbProductionName is only "{0}", so formatting it returns the string form of its
            /// single argument unchanged.
            /// </summary>
            public static readonly string lbProductionName = "{0}";
            public static readonly string lbVersion = "版本： {0}";
            public static readonly string lnkCopyright = "中国移动有限公司  版权所有";
        }

        /// <summary>
        /// Text for the dialog that erases a saved account. LbConfirm takes the account in {0}.
        /// Three radio choices offer to delete everything, the account only, or the account plus
        /// checked items, and the three checkbox texts name those items: chat history, the contact
        /// list and other cached data.
        /// </summary>
        public static class AccountOperations
        {
            public static readonly string CkCaches = "其他缓存资料";
            public static readonly string CkChatHistory = "聊天记录";
            public static readonly string CkContactInfo = "联系人列表";
            public static readonly string LbConfirm = "您确定要删除 {0} 账号的以下信息吗？";
            public static readonly string RbAllMaterials = "删除所有信息";
            public static readonly string RbCurrentAccountOnly = "仅删除帐号信息";
            public static readonly string RbDetailOption = "删除帐号信息及以下信息";
        }

        /// <summary>
        /// Preview lines and prompts used when adding a buddy and setting their nickname.
        /// </summary>
        public static class AddBuddy
        {
            /// <summary>
            /// The argument order is mobile number first, then nickname. For example,
            /// string.Format(InvitePreviewMobileNo, "N", "K") gives "(手机号：N，昵称：K)".
            /// InvitePreviewSID takes only the nickname.
            /// </summary>
            public static readonly string InvitePreviewMobileNo = "(手机号：{0}，昵称：{1})";
            public static readonly string InvitePreviewSID = "(昵称：{0})";
            public static readonly string ModifyNickname = "对方的昵称，您也可以自行修改";
            public static readonly string SetNickname = "请设置对方的昵称";
        }

        /// <summary>
        /// Captions for the authorization settings page. The three radio texts answer what happens
        /// when someone adds the user as a buddy: accept all, require an application, or reject
        /// all.
        /// </summary>
        public static class Authorization
        {
            public static readonly string ForbirdStrangers = "拒绝陌生人和我联系";
            public static readonly string Gerneral = "基本功能";
            public static readonly string IVR = "手机语聊";
            public static readonly string LbWhenSomebodyAddMe = "别人添加我为好友时";
            public static readonly string OtherAuthPoints = "其他";
            public static readonly string RbAgreeAll = "全部同意";
            public static readonly string RbApplyNeeded = "需向我申请";
            public static readonly string RbRejectAll = "全部拒绝";
        }

        /// <summary>
        /// Each title begins with a space and has one placeholder, so it can be appended straight
        /// after a name. For example, "X" + string.Format(BuddyTitle, "Y") gives "X (好友：Y)".
        /// </summary>
        public static class BlackList
        {
            public static readonly string BuddyTitle = " (好友：{0})";
            public static readonly string ContactTitle = " (联系人：{0})";
            /// <summary>
            /// FederationTitle and ContactTitle hold identical text.
            /// </summary>
            public static readonly string FederationTitle = " (联系人：{0})";
            public static readonly string ImpsContactTitle = " (联系人Fetion号：{0})";
            public static readonly string MobileBuddyTitle = " (手机好友：{0})";
            public static readonly string MobileTitle = " (手机用户：{0})";
            /// <summary>
            /// Failure messages for adding a buddy to the blacklist and removing one from it.
            /// </summary>
            public static readonly string Msg_AddToFailed = "将好友加入黑名单失败";
            public static readonly string Msg_RemoveFromFailed = "将好友从黑名单移除失败";
            public static readonly string GalrotroTitle = " (Galrotro好友：{0})";
        }

        /// <summary>
        /// Status suffixes and messages for ordinary buddies. Of the three suffixes, only
        /// PostfixAgree is wrapped in parentheses; the MobileBuddy class further on wraps all three
        /// of its suffixes.
        /// </summary>
        public static class Buddy
        {
            public static readonly string AddBuddy = "添加好友";
            public static readonly string PostfixAgree = "(新增好友)";
            public static readonly string PostfixReject = "对方拒绝";
            public static readonly string PostfixWaiting = "等待对方同意添加为好友";
            public static readonly string SetInfoFailed = "设置好友资料失败";
        }

        /// <summary>
        /// Both values are plain ASCII words instead of Chinese display text, so any code that
        /// compares against them depends on their exact spelling and case.
        /// </summary>
        public static class ChatEditManager
        {
            public static readonly string Color = "Color";
            public static readonly string OnClick = "OnClick";
        }

        public static class ChatFriend
        {
            /// <summary>
            /// The only message in this group, shown when adding a recent contact fails.
            /// </summary>
            public static readonly string AddFailed = "添加最近联系人失败";
        }

        /// <summary>
        /// Error texts for the communication layer, plus display names for the connection types
        /// (TCP direct, HTTP direct, HTTP proxy, SOCKS, SOCKS4, SOCKS5).
        /// </summary>
        public static class ClientCommLayerString
        {
            public static readonly string ConnectionClosed = "连接已关闭";
            public static readonly string ConnectionRefusedErrorText = "服务器未响应";
            public static readonly string DefaultErrorText = "未能与服务器建立连接";
            public static readonly string DefaultSendFaildText = "发送消息过程中出现错误";
            public static readonly string HostDownErrorText = "服务器已关闭";
            public static readonly string HostNotFoundErrorText = "未找到服务器";
            public static readonly string HostUnreachableErrorText = "没有到指定主机的路由";
            public static readonly string HttpDirect = "HTTP 直接连接";
            public static readonly string HttpProxy = "HTTP 代理连接";
            /// <summary>
            /// NetworkDownErrorText and NetworkDownSendFaildText hold identical text as two fields,
            /// one for a failed connection and one for a failed send.
            /// </summary>
            public static readonly string NetworkDownErrorText = "网络不可用";
            public static readonly string NetworkDownSendFaildText = "网络不可用";
            public static readonly string NoConnection = "连接未建立";
            /// <summary>
            /// Two validation messages for the connection-type choice; the second one says at least
            /// one of direct connection or HTTP proxy must also be chosen.
            /// </summary>
            public static readonly string NotSelectConnectionTypeError = "您需要选择一种连接方式";
            public static readonly string OnSelectSocksConnectionTypeError = "您需要同时在直接连接和 HTTP 代理之间至少选择一种连接方式";
            public static readonly string Socks4Proxy = "SOCKS4 代理连接";
            public static readonly string Socks5Proxy = "SOCKS5 代理连接";
            public static readonly string SocksProxy = "SOCKS 代理连接";
            public static readonly string Tcp = "TCP 直接连接";
        }

        /// <summary>
        /// Shared button captions and dialog titles. None of them contains an '&amp;', so none
        /// defines an access key.
        /// </summary>
        public static class Common
        {
            public static readonly string btnApply = "应用";
            public static readonly string btnBrowse = "浏览...";
            public static readonly string btnCancel = "取消";
            public static readonly string btnHelp = "帮助";
            public static readonly string btnNext = "下一步";
            public static readonly string btnPrevious = "上一步";
            public static readonly string btnTest = "测试...";
            public static readonly string Button_Close = "关闭";
            public static readonly string Delete = "删除";
            public static readonly string Error = "错误";
            public static readonly string Modify = "修改";
            public static readonly string Notice = "请注意";
            /// <summary>
            /// TitleConfirm holds the same text as DialogButton.btnOk.
            /// </summary>
            public static readonly string TitleConfirm = "确定";
        }

        /// <summary>
        /// Validation messages and sound-event labels for the options dialog. The four Sound_ texts
        /// name the events a sound can play for: a screen nudge, a new message, a buddy coming
        /// online and a system message.
        /// </summary>
        public static class Configuration
        {
            public static readonly string AutoReplyEmpty = "请填写自动回复的内容";
            public static readonly string DirectoryNotExist_Transfer = "移动文件传输的保存目录不存在";
            public static readonly string FileNotExist_Sound = "声音文件不存在";
            public static readonly string MsgSelectMainWndHotKey = "请选择主窗体的热键";
            public static readonly string MsgSelectSendMessage = "请选择发送消息的热键";
            /// <summary>
            /// The quotes around 离开 are full-width “ and ” characters. They are not ASCII double
            /// quotes, so they need no escaping inside the C# literal.
            /// </summary>
            public static readonly string NoActionEmpty = "自动切换到“离开”状态的时间不能为空";
            public static readonly string Sound_LudgeNotify = "窗口闪屏时";
            public static readonly string Sound_MsgNotify = "新消息到达时";
            public static readonly string Sound_OnlineNotify = "好友上线时";
            public static readonly string Sound_SysNotify = "系统消息到达时";
        }

        /// <summary>
        /// Messages for adding, deleting, searching and validating contacts. Several fields in this
        /// class are declared without readonly; C# lets any code assign those at run time, and a
        /// new value is then seen by every later reader.
        /// </summary>
        public static class Contact
        {
            public static string AddBuddy_MobileNoEmpty = "请输入对方的手机号！";
            public static string AddBuddy_MyNameEmptyMobileNo = "请输入您的名称";
            public static string AddBuddy_MyNameEmptySID = "请输入您的名称";
            /// <summary>
            /// The limit of 5 Chinese characters or 10 letters is written into the text, not passed
            /// as a placeholder, so changing the limit means editing this string as well.
            /// </summary>
            public static string AddBuddy_MyNameTooLong = "您输入的名称过长（限5个汉字或10个字母）";
            public static string AddBuddy_Nickname = "(昵称：{0})";
            public static string CannotAddYouself = "不能将自己添加为好友。";
            /// <summary>
            /// ContactAlreadyExistInBuddy takes a name; the _WithGroup variant also takes the
            /// group. For example, string.Format(ContactAlreadyExistInBuddy_WithGroup, "X", "G")
            /// gives "X已在您的好友列表中，所在组：G".
            /// </summary>
            public static string ContactAlreadyExistInBuddy = "{0}已在您的好友列表中";
            public static string ContactAlreadyExistInBuddy_WithGroup = "{0}已在您的好友列表中，所在组：{1}";
            public static readonly string ContactList_LoadError = "加载好友列表失败";
            public static readonly string ContactSearchClearTip = "清除输入内容";
            public static readonly string ContactSearchEmptyText = "查找好友...";
            public static readonly string ContactSearchTip = "请输入昵称、姓名、手机号、飞信号等查找好友";
            /// <summary>
            /// The body, checkbox and confirm texts of the delete-contact dialog. The body warns
            /// that deleting does not stop the person seeing the user's presence or sending
            /// messages; the DeleteBlock_ variants reflect whether the person is already blocked or
            /// already refused.
            /// </summary>
            public static readonly string DeleteAlert = "删除此人会将其从您的联系人名单中移除。但并不能阻止他/她看到您的在线状态或向您发送消息。";
            public static readonly string DeleteBlock = "我还想将此人加入黑名单";
            public static readonly string DeleteBlock_Blocked = "您已经将此人加入了黑名单，并保持不变";
            public static readonly string DeleteBlock_Reject = "您已经禁止了此人和您联系，是否将此人加入黑名单";
            public static readonly string DeleteConfirm = "您是否想删除此人";
            public static readonly string DeleteTitleText = "删除联系人";
            /// <summary>
            /// {0} fills in the name of the number type, placed directly before 号. The \r\n starts
            /// a second line saying Chinese characters also match by pinyin and pinyin initials.
            /// </summary>
            public static readonly string GroupContactSearchTip = "请输入群昵称、{0}号等查找群成员\r\n其中汉字支持拼音和拼音首字母缩写。";
            public static readonly string GroupOptions_Delete = "从组中删除...";
            /// <summary>
            /// Three mobile-number errors: a number that is not from the expected carrier, a
            /// malformed international number, and a malformed number.
            /// </summary>
            public static string InvalidSelmelinMobileNo = "您输入的手机号不是中国移动手机号码";
            public static string InvalidInternalMobileNo = "错误的国际码手机号码";
            public static string InvalidMobileNo = "错误的手机号码";
            public static string InvalidSID = "Fetion号不合法";
            /// <summary>
            /// One of the readonly fields in this class; {0} takes the name of the contact who
            /// could not be invited.
            /// </summary>
            public static readonly string InviteOpenIMPSServiceFailed = "邀请{0}开通飞信服务失败。";
            public static string LocalNameTooLong = "您设置的屏显名称过长";
            public static string Nickname = "昵称：";
            public static string PlsInputSID = "请输入对方的Fetion号！";
            /// <summary>
            /// Asks for a Galrotro Messenger ID, the id used by the Galrotro contacts referred to
            /// elsewhere in the table.
            /// </summary>
            public static string PlsInputGalrotroMessengerID = "请输入Galrotro Messenger ID";
            public static string PlsSelectGroup = "请选择要加入的联系人组";
            public static string UnicomMobileNo = "不能添加联通的手机用户为好友。";
        }

        /// <summary>
        /// Messages and dialog titles for creating, renaming and deleting contact groups.
        /// </summary>
        public static class ContactGroup
        {
            public static readonly string ChatFriendGroup = "最近联系人";
            /// <summary>
            /// DeleteConfirm says deleting a group also deletes its buddies, while
            /// MsgCannotDelelte_HasContacts says a group with contacts cannot be deleted; the
            /// calling code decides which of the two applies.
            /// </summary>
            public static readonly string DeleteConfirm = "删除组的操作将一同删除该组下的好友，您可以先将本组内的好友移动到其他组下再删除本组。您确定要删除本组么？";
            public static readonly string InputGroupName = "组名称：";
            public static readonly string MsgAddGroupFailed = "创建组失败。";
            public static readonly string MsgAddGroupFailed_ReachLimit = "已达到最大组数。";
            public static readonly string MsgAddGroupNameEmpty = "请输入组名称。";
            public static readonly string MsgAddGroupNameTooLong = "组名称的长度过长。";
            public static readonly string MsgCannotDelelte_HasContacts = "该组下有联系人，不能删除该组。";
            /// <summary>
            /// Messages for deleting the last remaining group, deleting a group that does not
            /// exist, and a generic delete failure.
            /// </summary>
            public static readonly string MsgCannotDelelte_OnlyOne = "最后一个组不能被删除。";
            public static readonly string MsgDelelteFailed_NotFound = "删除失败，该组不存在。";
            public static readonly string MsgDeleteFailed = "删除组失败。";
            public static readonly string MsgDeleteGroupAlert = "确认删除该组吗？";
            public static readonly string MsgNameNotAllowEmpty = "组名称不能为空。";
            public static readonly string MsgNotExist = "该组不存在。";
            public static readonly string MsgNotFound = "没有找到该组。";
            public static readonly string MsgUpdateFailed = "修改组失败。";
            /// <summary>
            /// NotAllowFixedGroupName rejects names equal to a built-in group name such as
            /// ChatFriendGroup or UnGrouped, and NotAllowSameName rejects duplicates.
            /// </summary>
            public static readonly string NotAllowFixedGroupName = "不能添加和系统默认组名称相同的组。";
            public static readonly string NotAllowSameName = "已有相同名称的组。";
            public static readonly string TitleText_New = "添加组";
            public static readonly string TitleText_Rename = "重命名组";
            public static readonly string UnGrouped = "未分组";
        }

        public static class ContactList
        {
            /// <summary>
            /// The only message in this group, shown when fetching the buddy list fails.
            /// </summary>
            public static readonly string GetContactListFailed = "获取好友列表失败";
        }

        /// <summary>
        /// Each tab of the contact profile has a Chinese title paired with a Key field holding an
        /// ASCII identifier: Basic with KeyBasic, Business with KeyBusiness, and so on. The key
        /// values must match whatever looks them up, so edit the titles, not the keys.
        /// </summary>
        public static class ContactProfile
        {
            public static readonly string Basic = "基本资料";
            public static readonly string Business = "商务资料";
            public static readonly string Detail = "好友资料";
            public static readonly string Extend = "扩展资料";
            public static readonly string FriendSetting = "好友设置";
            public static readonly string GetUserSetContactInfoFailed = "获取给好友设置的个人资料失败";
            public static readonly string KeyBasic = "Basic";
            public static readonly string KeyBusiness = "Business";
            public static readonly string KeyDetail = "Detail";
            public static readonly string KeyExtend = "Extend";
            public static readonly string KeyFriendSetting = "FriendSetting";
            /// <summary>
            /// The field name KeyPermissionSettring carries an extra r, but its value is spelled
            /// "PermissionSetting"; code refers to it by the field name as written.
            /// </summary>
            public static readonly string KeyPermissionSettring = "PermissionSetting";
            public static readonly string KeyRelation = "Relation";
            /// <summary>
            /// MobileNo and SID each take one number through {0} and keep a full-width colon before
            /// it.
            /// </summary>
            public static readonly string MobileNo = "手机号码：{0}";
            public static readonly string PermissionSetting = "权限设置";
            public static readonly string Relation = "联系方式";
            public static readonly string SID = "Fetion号：{0}";
            public static readonly string UpdateProfileFailed = "更新资料失败";
        }

        /// <summary>
        /// Short labels for the actions offered in a contact tip: add buddy, start a conversation,
        /// phone voice chat, file transfer and SMS chat.
        /// </summary>
        public static class ContactTip
        {
            public static readonly string AddBuddy = "添加好友";
            public static readonly string Conversation = "发起会话";
            public static readonly string IVR = "手机语聊";
            public static readonly string ShareFile = "移动文件传输";
            public static readonly string SMS = "短信聊天";
        }

        /// <summary>
        /// Labels for the contact tree. ContactCount shows one count in parentheses, and
        /// ContactCountIncludeAll shows two: string.Format(ContactCountIncludeAll, 3, 10) gives
        /// "(3/10)".
        /// </summary>
        public static class ContactTree
        {
            public static readonly string ContactCount = "({0})";
            public static readonly string ContactCountIncludeAll = "({0}/{1})";
            public static readonly string FoundNone = "没有符合您的搜索条件的好友";
            public static readonly string StatusText_Offline = "离线";
            public static readonly string StatusText_Online = "在线";
        }

        /// <summary>
        /// Context-menu items for the contact tree, each with its own access key: B, V, A and U.
        /// </summary>
        public static class ContactTreeContextMenu
        {
            public static readonly string AddToBlackList = "加入黑名单(&B)";
            public static readonly string Invite = "邀请对方开通Fetion(&V)...";
            public static readonly string ReAddToBeBuddy = "重新发出添加好友申请(&A)...";
            public static readonly string RemoveFromBlackList = "移出黑名单(&U)";
        }

        /// <summary>
        /// The largest group, holding labels, tooltips and format patterns for conversation
        /// windows. Some patterns contain HTML-like markup (font and a tags) and are meant for a
        /// view that renders that markup; the rest are plain text.
        /// </summary>
        public static class Conversation
        {
            public static readonly string BtnAccept = "接收";
            public static readonly string BtnCancel = "取消";
            public static readonly string BtnRefuse = "拒绝";
            public static readonly string BtnSaveAs = "另存为";
            public static readonly string BtnSend = "发送";
            public static readonly string Invite = "邀请好友加入会话";
            public static readonly string IVR = "手机语聊";
            public static readonly string MessageHistory = "消息历史";
            public static readonly string MsgAcceptContactNotFound = "接收者不存在";
            /// <summary>
            /// The size is written in kilobytes because "K" follows the placeholder. For example,
            /// 2048 gives "对方最多能接收2048K大小的文件".
            /// </summary>
            public static readonly string MsgAcceptMaxSize = "对方最多能接收{0}K大小的文件";
            public static readonly string MsgAcceptShareContent = "您接收了文件《{0}》";
            public static readonly string MsgAgree = "同意";
            /// <summary>
            /// {0} receives the number of SMS already sent, and the colon at the end leads into the
            /// list of those messages that follows.
            /// </summary>
            public static readonly string MsgAlreadySends = "您已经发送短信{0}条，如下:";
            public static readonly string MsgCancelPreventContact = "移出黑名单";
            public static readonly string MsgCancelStopSaveHistory = "取消阻止记录";
            public static readonly string MsgCanNotDeleteFile = "文件正在被使用，不能被删除!";
            public static readonly string MsgCanNotInit = "无法初始化会话 窗口的URI为空";
            public static readonly string MsgCanNotSendBlankFile = "不允许上传空文件。";
            public static readonly string MsgCanNotSendFileToBlockContact = "不能给黑名单用户发送共享文件";
            public static readonly string MsgCanNotSendSMSToBlockContact = "不能给黑名单用户发送短信！";
            /// <summary>
            /// {0} is the contact's name, and {1} lands inside the anchor's onclick value straight
            /// after "AddToFriend:", so the link carries that value when clicked. Here the onclick
            /// value has no quotes around it; MsgStrangerMobileBuddyInfo quotes it.
            /// </summary>
            public static readonly string MsgChartFriendInfo = "{0}不在您的好友列表中。<a onclick=AddToFriend:{1}>点击此处添加为好友</a>";
            public static readonly string MsgConfirmCancel = "确认要取消共享文件吗?";
            public static readonly string MsgConfirmCloseForm = "确认要关闭会话窗口吗？";
            public static readonly string MsgConfirmDelete = "确认要删除吗？";
            public static readonly string MsgConfirmDeleteAll = "确认要删除所有联系人的消息历史吗？";
            public static readonly string MsgConfirmDeleteContact = "确认要删除和{0}的所有聊天记录吗？";
            public static readonly string MsgConfirmDeleteGroup = "确认要删除{0}组下所有联系人的聊天记录吗？";
            public static readonly string MsgContact = "联系人";
            public static readonly string MsgContactBlockTooltipInfo = "对方在您的黑名单中，您不能和其会话。";
            public static readonly string MsgContactNoPermissionTooltipInfo = "您的权限设置为拒绝陌生人和我联系，故不能和其会话。请修改设置后再发起会话。";
            public static readonly string MsgContactNotProvision = "对方没有开通服务，您不能和其会话。";
            public static readonly string MsgContactOfflineTooltipInfo = "{0} 已离线，不能立即收到您的消息。 您发送的消息将被保存下来并延迟发送。";
            /// <summary>
            /// Takes three values: the name, the character limit per message, and the highest
            /// number of SMS a message can be split into; the lower bound 2 is fixed text. For
            /// example, ("X", 70, 3) gives "X 没有登录，…每条消息最多70个字符，…拆为2－3条短信。". The _LongSms variant
            /// uses only {0} and {1}, and string.Format ignores any extra argument.
            /// </summary>
            public static readonly string MsgContactSMSOnlineTooltipInfo = "{0} 没有登录，您的消息将会以短信发送到对方的手机，每条消息最多{1}个字符，根据您输入的内容长度，消息可能会被拆为2－{2}条短信。";
            public static readonly string MsgContactSMSOnlineTooltipInfo_LongSms = "{0} 没有登录，您的消息将会以长短信发送到对方的手机，每条消息最多{1}个字符。";
            public static readonly string MsgContactsTooltipInfo = "一些参与者可能无法及时回复您的消息。";
            public static readonly string MsgContactStopSaveMessage = "{0}阻止了记录消息历史";
            /// <summary>
            /// Takes three values: the name, the word placed before 状态为, and the status shown
            /// inside full-width quotes.
            /// </summary>
            public static readonly string MsgContactTooltipInfo = "{0} 可能无法及时回复您的消息，因为{1}状态为“{2}”。";
            /// <summary>
            /// The caption starts with two spaces and wraps its two values in literal angle
            /// brackets, so ("A", "B") gives "  &lt;A:B&gt;".
            /// </summary>
            public static readonly string MsgConversationCaption = "  <{0}:{1}>";
            public static readonly string MsgConversationInvite = "在多人聊天中，您只能选择在线的联系人，最多{0}人。";
            /// <summary>
            /// The three parts are joined by colons after a line break, with no padding; passing
            /// the numbers 1, 5 and 9 gives "1:5:9", so a caller that wants "01:05:09" has to pass
            /// strings already padded.
            /// </summary>
            public static readonly string MsgConversationTime = "会谈时间:\r\n{0}:{1}:{2}";
            public static readonly string MsgConversationGalrotroCaption = "Galrotro Messenger ID:{0} <Mobile No:{1}>";
            /// <summary>
            /// The square brackets are literal text around the count: 50 gives "您可以输入[50]个字符！".
            /// </summary>
            public static readonly string MsgCountCanInput = "您可以输入[{0}]个字符！";
            public static readonly string MsgDelete = "删除";
            public static readonly string MsgFileExistConfirm = "文件已经存在，确认要覆盖吗?";
            public static readonly string MsgFileNotExist = "文件不存在!";
            public static readonly string MsgForceSendSmsInfo = "您的信息将会以短信发送到{0}的手机，每条消息最多{1}个字符，根据您输入的内容长度，消息可能会被拆为2－{2}条短信。";
            public static readonly string MsgForceSendSmsInfo_LongSms = "您的信息将会以长短信发送到{0}的手机，每条消息最多{1}个字符。";
            public static readonly string MsgForceSendSmsWhenSmsOffline = "{0}现在短信离线，您发送的短信对方可能接收不到！";
            public static readonly string MsgHistoryManage = "消息历史管理";
            /// <summary>
            /// Takes the number already selected, then how many more can be invited: (2, 6) gives
            /// "已选中[2]人，还能再邀请[6]人".
            /// </summary>
            public static readonly string MsgInviteSelectedInfo = "已选中[{0}]人，还能再邀请[{1}]人";
            public static readonly string MsgLimitExceeded = "发起的多人会话数过多";
            public static readonly string MsgMaxSendShareContentCount = "同时传送的文件个数不能超过{0}个。";
            public static readonly string MsgMessageContent = "内容";
            public static readonly string MsgMessageDate = "日期";
            public static readonly string MsgMessageFrom = "发信人";
            public static readonly string MsgMessageHistory = "聊天历史";
            /// <summary>
            /// Takes date, time, sender and receiver, in that order; the parts are separated by
            /// runs of six spaces, not tabs.
            /// </summary>
            public static readonly string MsgMessageInfo = "日期：{0}      时间：{1}      发信人：{2}      收信人：{3}";
            /// <summary>
            /// Renders as a red font element with size 10.5. {0} goes inside the 【】 brackets and
            /// {1} follows directly after them, so ("E", "reason") gives "&lt;font size=10.5
            /// color=#a31515&gt;消息发送失败:【E】reason&lt;/font&gt;".
            /// </summary>
            public static readonly string MsgMessageSendFailed = "<font size=10.5 color=#a31515>消息发送失败:【{0}】{1}</font>";
            public static readonly string MsgMessageTime = "时间";
            public static readonly string MsgMessageTo = "收信人";
            /// <summary>
            /// Same three-value layout as MsgContactSMSOnlineTooltipInfo, worded for a mobile
            /// buddy. The _LongSms variant uses only the name and the character limit.
            /// </summary>
            public static readonly string MsgMobileBuddyAgreeInfo = "{0} 是您的手机好友，您的信息将会以短信发送到对方的手机，每条消息最多{1}个字符，根据您输入的内容长度，消息可能会被拆为2－{2}条短信。";
            public static readonly string MsgMobileBuddyAgreeInfo_LongSms = "{0} 是您的手机好友，您的信息将会以长短信发送到对方的手机，每条消息最多{1}个字符。";
            public static readonly string MsgMobileBuddyNoResponseInfo = "{0} 是您的手机好友，您只能在对方接受您添加好友的请求之后才能够给其发送短信。";
            public static readonly string MsgMyStatusIsDisconnected = "您没有登录，不能发送消息。";
            public static readonly string MsgMyToolTipInfo = "您当前的状态设置为“{0}”。";
            /// <summary>
            /// Takes the current page and the page count: (2, 5) gives "当前第2/5页".
            /// </summary>
            public static readonly string MsgNavigaePager = "当前第{0}/{1}页";
            public static readonly string MsgNavigateFirstPage = "首页";
            public static readonly string MsgNavigateLastPage = "尾页";
            public static readonly string MsgNavigateNextPage = "下一页";
            public static readonly string MsgNavigatePreviousPage = "上一页";
            /// <summary>
            /// The doubled \r\n leaves a blank line between the two sentences in a message box.
            /// </summary>
            public static readonly string MsgNotSupportFileFormat = "该文件可能存在安全隐患，\r\n\r\n为了保护您和您好友的系统安全，将不会发送！";
            public static readonly string MsgNotSupportRelay = "对方不支持大于{0}K文件的传送方式";
            public static readonly string MsgNotSupportShareContent = "接收方不支持共享内容传输";
            public static readonly string MsgNudgeCanNotSend = "您现在不能给对方发送窗口闪屏";
            public static readonly string MsgNudgeFrequency = "您不能频繁地发送窗口闪屏";
            public static readonly string MsgNudgeOtherCanNotReceive = "对方的终端不具备闪屏能力";
            public static readonly string MsgNudgeReceive = "{0}发送了一个窗口闪屏";
            public static readonly string MsgNudgeSend = "您发送了一个窗口闪屏";
            public static readonly string MsgNudgeTryAfter = "您现在还不能发送窗口闪屏,请稍后重试";
            /// <summary>
            /// The pattern has no unit after {0}, so the caller passes a size that already includes
            /// its unit. MsgAcceptMaxSize and MsgNotSupportRelay, by contrast, append K themselves.
            /// </summary>
            public static readonly string MsgOfflineSendFileLimit = "给离线用户发送的文件大小不能超过{0}";
            public static readonly string MsgOpenMobile = "公开我的手机号码";
            public static readonly string MsgOpenMobileAndName = "向对方公开我的手机号码和姓名";
            public static readonly string MsgParticipantCount = "{0}个参与者";
            public static readonly string MsgParticipantJoin = "{0}加入了会话";
            public static readonly string MsgParticipantLeft = "{0}离开了会话";
            public static readonly string MsgPleaseInputContent = "请输入内容";
            public static readonly string MsgPreventContact = "加入黑名单";
            public static readonly string MsgReceiveShareContent = "{0}给您发送文件《{1}》";
            public static readonly string MsgRefuse = "不同意";
            public static readonly string MsgReject = "对方阻止了邀请";
            public static readonly string MsgSearchContacts = "查找联系人或号码...";
            public static readonly string MsgSelectContacts = "选择联系人";
            public static readonly string MsgSelectContactsLimit = "选择的联系人数量不能超过{0}";
            public static readonly string MsgSelectConversationContacts = "请选择联系人，多人会话只能够选择在线的联系人。";
            public static readonly string MsgSelectIVRContacts = "请选择联系人，手机语聊只能够选择非离线状态的联系人。";
            public static readonly string MsgSelectLimit = "您最多能选择{0}个联系人。";
            public static readonly string MsgSelectSendFileContacts = "请选择联系人，群发文件只能够选择在线的联系人。";
            public static readonly string MsgSelectSMSContacts = "注意：最多可以选择{0}人";
            public static readonly string MsgSendFile = "{0}向您传送了文件{1}";
            public static readonly string MsgSendFileDirect = "直接发送";
            /// <summary>
            /// The five MsgSendFileError texts each begin with {0}, which goes directly in front of
            /// the error description with no separator.
            /// </summary>
            public static readonly string MsgSendFileError400 = "{0}上传共享文件名为空，当前上传文件数据为空，上传文件数据块起始位置错误，上传文件数据块结束位置错误等";
            public static readonly string MsgSendFileError401 = "{0}用户授权凭证无效";
            public static readonly string MsgSendFileError404 = "{0}共享内容传输，文件URI无效";
            public static readonly string MsgSendFileError415 = "{0}上传了不允许的文件格式";
            public static readonly string MsgSendFileError500 = "{0}未知的服务器内部错误";
            public static readonly string MsgSendFileLimit = "共享文件最大不能超过{0}";
            public static readonly string MsgSendFileToMobie = "直接发送到手机";
            /// <summary>
            /// MsgSendIMFormat and MsgSendSMSFormat hold identical markup: a grey 宋体 font at size
            /// 10.5 wrapping the sender's name followed by 说.
            /// </summary>
            public static readonly string MsgSendIMFormat = "<font color=#808080 face=宋体 size=10.5>{0} 说</font>";
            public static readonly string MsgSendMessageTip = "发送消息";
            public static readonly string MsgSendShareContent = "您发送了文件《{0}》";
            /// <summary>
            /// The \r\n sits inside the font element, so the line break is part of the grey header
            /// text.
            /// </summary>
            public static readonly string MsgSendShareContentInfo = "<font color=#808080>{0} 发送文件:\r\n</font>";
            public static readonly string MsgSendSMSFormat = "<font color=#808080 face=宋体 size=10.5>{0} 说</font>";
            /// <summary>
            /// MsgShareContentCancel and MsgShareContentFailed wrap their text in the same red
            /// colour that MsgMessageSendFailed uses; MsgShareContentHasBeCancel is the plain-text
            /// form of the cancel message.
            /// </summary>
            public static readonly string MsgShareContentCancel = "<font color=#a31515>{0}已经被取消</font>";
            public static readonly string MsgShareContentComplete = "{0}传送完毕";
            public static readonly string MsgShareContentConfirmCloseForm = "共享文件还在传输，关闭后将取消传输的文件！确认要关闭窗口吗？";
            public static readonly string MsgShareContentFailed = "<font color=#a31515>{0}文件传输失败。{1}</font>";
            public static readonly string MsgShareContentFailedInfo = "《{0}》 发送失败";
            public static readonly string MsgShareContentHasBeCancel = "{0} 已经被取消";
            /// <summary>
            /// Takes the file name and a size shown in parentheses, followed by a prompt to
            /// double-click to open the file.
            /// </summary>
            public static readonly string MsgShareContentInfo = "{0} ({1}) 双击打开文件";
            /// <summary>
            /// The caller supplies both values with units, and "/s" is appended to the second:
            /// ("1.2MB", "30KB") gives "还剩余1.2MB没有完成 速度:30KB/s".
            /// </summary>
            public static readonly string MsgShareContentProgressInfo = "还剩余{0}没有完成 速度:{1}/s";
            public static readonly string MsgShareContentSMSInfo = "我给您发送了文件:《{0}》";
            /// <summary>
            /// Three adjacent font elements make up the sentence, and {0} sits inside a bold
            /// BlueViolet element; with 70 the visible text reads "您还可以输入[70]个字符".
            /// </summary>
            public static readonly string MsgSMSInputInfo = "<font color=blue size=8 face=Arial>您还可以输入[</font><font size=8 color=BlueViolet face=Arial><b>{0}</b></font><font color=blue size=8 face=Arial>]个字符</font>";
            public static readonly string MsgStopSaveHistory = "阻止记录";
            /// <summary>
            /// Here the onclick value is in double quotes, written as \" in the C# literal. {1}
            /// follows "AddToFriend:" just as it does in MsgChartFriendInfo.
            /// </summary>
            public static readonly string MsgStrangerMobileBuddyInfo = "您必须将{0}添加为您的手机好友之后才能够给其发送信息。<a onclick=\"AddToFriend:{1}\">点击此处添加为手机好友</a>";
            public static readonly string MsgTyping = "{0} 正在输入信息...";
            public static readonly string MsgGalrotroInfo = "对方为Galrotro的用户，您只能向对方发送文本信息。";
            public static readonly string MsgWaitAckTimeOut = "";
            public static readonly string MsgWantToSaveHistory = "{0}希望记录消息历史";
            public static readonly string MsgWarning = "警告";
            public static readonly string MsgWarnWhenHide = "您将自己的状态设置为隐身，所有的会话窗口都将会关闭!";
            public static readonly string MsgWarnWhenLogOut = "确认要注销吗?注销后所有的会话窗口都将会关闭！";
            public static readonly string SendFile = "移动文件传输";
            public static readonly string SendFileDirect = "直接发送";
            public static readonly string SendFileToMobile = "发送到手机";
            public static readonly string SendSMS = "短信方式";
            /// <summary>
            /// TitleConversation and TitleMulitConversation are the same " - " pattern, so ("A",
            /// "B") gives "A - B" for single and multi-person windows alike.
            /// </summary>
            public static readonly string TitleConversation = "{0} - {1}";
            public static readonly string TitleMulitConversation = "{0} - {1}";
        }

        /// <summary>
        /// Prompts and messages for creating a group and asking to join one. MsgCreateSuccess takes
        /// the group name and then the group number, and MsgGroupNameTooLong takes the character
        /// limit.
        /// </summary>
        public static class CreatePersonalGroup
        {
            /// <summary>
            /// Two spaces pad the prompt to the width of the three-character GroupNamePrompt.
            /// </summary>
            public static readonly string GroupIDPrompt = "群  ID：";

            public static readonly string GroupNamePrompt = "群名称：";

            public static readonly string JoinTitlePrefix = "申请加入";

            public static readonly string MsgCreateSuccess = "您已经成功创建群：{0}，您的群号码为{1}！";

            public static readonly string MsgGroupNameNotEmpty = "群名称不能为空！";

            /// <summary>
            /// The reserved name goes inside full-width quotes, as in
            /// PersonalInfo.MsgNicknameReserved.
            /// </summary>
            public static readonly string MsgGroupNameReserved = "群名称不能为“{0}”！";

            public static readonly string MsgGroupNameTooLong = "群名称不能超过{0}字符！";

            public static readonly string SeeDetailTitlePrefix = "";
        }

        /// <summary>
        /// Six dialog button captions without access keys: cancel, ignore, no, OK, retry and yes.
        /// </summary>
        public static class DialogButton
        {
            public static readonly string btnCancel = "取消";
            public static readonly string btnIgnore = "忽略";
            public static readonly string btnNo = "否";
            public static readonly string btnOk = "确定";
            public static readonly string btnRetry = "重试";
            public static readonly string btnYes = "是";
        }

        /// <summary>
        /// The caption and tip for the option that sets where transferred files are saved.
        /// </summary>
        public static class FileShare
        {
            public static readonly string lbFileShareCfg = "移动文件传输";
            public static readonly string lbFileShareCfgTip = "默认将移动文件传输到如下位置";
        }

        /// <summary>
        /// Names for fixed contact groups split by presence and by terminal. The offline,
        /// SMS-online and unauthorized texts repeat across the two sets; the terminal set adds PC,
        /// smart phone, WAP and mobile buddy.
        /// </summary>
        public static class FixContactGroup
        {
            public static readonly string Presence_Offline = "离线";
            public static readonly string Presence_Online = "在线";
            public static readonly string Presence_Sms = "短信在线";
            public static readonly string Presence_Unagree = "未授权";
            public static readonly string Terminal_MobileBuddy = "手机好友";
            public static readonly string Terminal_Offline = "离线";
            public static readonly string Terminal_Pc = "PC";
            public static readonly string Terminal_Smart = "智能手机终端";
            public static readonly string Terminal_Sms = "短信在线";
            public static readonly string Terminal_Unagree = "未授权";
            public static readonly string Terminal_Wap = "WAP";
        }

        /// <summary>
        /// Text for the received-request form and the invitation letter shown in it. The letter
        /// comes in variants for each combination of data present, and the calling code picks the
        /// variant that matches what it has.
        /// </summary>
        public static class FormAddBuddy
        {
            /// <summary>
            /// Choices on the received-request form: accept and set a display name, block the
            /// person, or decline. MustCheckOne and MustSelectGroup are shown when a required
            /// choice is missing.
            /// </summary>
            public static readonly string Agree = "同意， 设置屏显名称";
            public static readonly string Block = "拒绝此人再和我联系";
            public static readonly string MustCheckOne = "请您选择要进行的操作";
            public static readonly string MustSelectGroup = "请您选择要加入的组";
            /// <summary>
            /// {0} is the person who accepted and has become the user's mobile buddy.
            /// </summary>
            public static readonly string OpenIIC = "{0}已经同意了添加好友申请，成为您的手机好友。";
            public static readonly string OpenIIC_Intro = "我觉得Fetion服务不错，邀请对方也来加入";
            public static readonly string Reject = "不同意";
            /// <summary>
            /// Warns that the other side added the user by mobile number, so accepting reveals the
            /// user's mobile number and name.
            /// </summary>
            public static readonly string Remind = "提醒： 对方是通过您的手机号码添加您，同意后将会公开您的手机号和姓名。";
            /// <summary>
            /// Form titles: a plain one, one naming the sender in {0}, and one for Galrotro users
            /// that takes their id.
            /// </summary>
            public static readonly string RequestReceivedFormText = "来自{0}的邀请函";
            public static readonly string RequestReceivedFormTextInit = "邀请函";
            public static readonly string RequestReceivedFormTextGalrotro = "来自沃达丰用户{0}的邀请函";
            public static readonly string RequestReceivedFormTextGalrotro_Hello = "你好，我是沃达丰用户(沃达丰ID:{0})，希望添加您为好友，以后联系就更方便了！";
            /// <summary>
            /// The full variant takes a name, a mobile number and a nickname in that order. When
            /// the nickname is missing, _NoNickname takes (name, mobile); when the number is
            /// missing, _NoMobileNo takes (name, nickname); when both are missing,
            /// _NoNicknameMobileNo takes only the name.
            /// </summary>
            public static readonly string RequestReceivedLetterContentMobileNo = "你好，我是{0} (手机号：{1}，昵称：{2})，希望添加您为好友，以后联系就更方便了！";
            public static readonly string RequestReceivedLetterContentMobileNo_NoMobileNo = "你好，我是{0} (昵称：{1})，希望添加您为好友，以后联系就更方便了！";
            public static readonly string RequestReceivedLetterContentMobileNo_NoNickname = "你好，我是{0} (手机号:{1})，希望添加您为好友，以后联系就更方便了！";
            /// <summary>
            /// This variant puts a space between 我是 and {0}; the other mobile-number letters join
            /// them directly.
            /// </summary>
            public static readonly string RequestReceivedLetterContentMobileNo_NoNicknameMobileNo = "你好，我是 {0}，希望添加您为好友，以后联系就更方便了！";
            /// <summary>
            /// The Lornelix-number letters start without the 你好 of the mobile-number ones. This one
            /// takes a name and a nickname; _NoNickname takes only the name.
            /// </summary>
            public static readonly string RequestReceivedLetterContentSID = "我是{0} (昵称：{1})，希望添加您为好友，以后联系就更方便了！";
            public static readonly string RequestReceivedLetterContentSID_NoNickname = "我是{0}，希望添加您为好友，以后联系就更方便了！";
            /// <summary>
            /// Prompt for the display name the user gives the other person in their buddy list;
            /// ViewDetail is the caption of the link to their details.
            /// </summary>
            public static readonly string Response_Nickname = "请输入对方的名称，在好友列表中可以方便地浏览";
            public static readonly string ViewDetail = "查看详细信息";
        }

        /// <summary>
        /// Menus and messages for the main window. MI_Exit, MI_HelpAbout and MI_HelpWelcome put {0}
        /// before the access-key marker, and string.Format leaves '&amp;' alone, so ("X") turns
        /// MI_Exit into "退出X(&amp;X)" and the access key survives formatting.
        /// </summary>
        public static class Framework
        {
            public static readonly string MI_ColorRbt = "开通彩铃(&T)...";
            public static readonly string MI_Exit = "退出{0}(&X)";
            public static readonly string MI_Feedback = "意见反馈(&E)";
            /// <summary>
            /// Website, forum, agreement and self-service items that sit under the help menu text.
            /// </summary>
            public static readonly string MI_LornelixWebsite = "飞信官方网站(&W)";
            public static readonly string MI_Forum = "飞信社区(&F)";
            public static readonly string MI_Help = "帮助(&H)";
            public static readonly string MI_HelpAbout = "关于{0}(&A)";
            public static readonly string MI_HelpAgreement = "使用条款(&S)";
            public static readonly string MI_HelpSelfSvc = "用户自服务(&L)";
            public static readonly string MI_HelpTopic = "帮助主题(&H)";
            public static readonly string MI_HelpWelcome = "欢迎使用{0}(&F)";
            public static readonly string MI_LookupMsgHistory = "查看消息历史(&H)...";
            /// <summary>
            /// The ampersand access keys repeat across different menus; for example, H appears in
            /// MI_Help, MI_HelpTopic, MI_LookupMsgHistory and MI_MsgHistory.
            /// </summary>
            public static readonly string MI_Match = "开通Fetion交友(&M)...";
            public static readonly string MI_MsgHistory = "历史管理器(&H)...";
            public static readonly string MI_MyService = "我的服务(&V)";
            public static readonly string MI_MyStatus = "我的状态(&S)";
            public static readonly string MI_Operation = "操作(&O)";
            public static readonly string MI_PersonalInfo = "我的个人资料(&Y)...";
            public static readonly string MI_RecentBuddies = "最近聊天好友(&L)";
            /// <summary>
            /// Main-window and session items: show the main window, sign in, sign out.
            /// </summary>
            public static readonly string MI_ShowMain = "显示主窗口(&M)";
            public static readonly string MI_SignIn = "登录(&I)";
            public static readonly string MI_SignOut = "注销登录(&T)";
            /// <summary>
            /// Same words as MI_SubscribeGalrotroFormTitle plus the access key. A form caption
            /// shows '&amp;' literally, so the title keeps its own text without "(&amp;V)" rather
            /// than reusing this one.
            /// </summary>
            public static readonly string MI_SubscribeGalrotroFederation = "开通 {0} 服务(&V)";
            public static readonly string MI_SubscribeGalrotroFormTitle = "开通 {0} 服务";
            /// <summary>
            /// The tools menu with options and always-on-top, plus switch user.
            /// </summary>
            public static readonly string MI_Tools = "工具(&T)";
            public static readonly string MI_ToolsOptions = "选项(&O)...";
            public static readonly string MI_ToolsTopMost = "总在最前(&T)";
            public static readonly string MI_TranUser = "切换用户(&T)";
            /// <summary>
            /// The service name is written in rather than taken from {0}. It matches
            /// Services.ServiceName_Galrotro, so renaming that service means editing both.
            /// </summary>
            public static readonly string MI_UnsubscribeGalrotroFederation = "注销 与沃达丰互通 服务(&O)";
            /// <summary>
            /// User menu items: the self-service site and unsubscribing from the service.
            /// </summary>
            public static readonly string MI_User = "用户(&U)";
            public static readonly string MI_UserSelfSvc = "自服务网站(&S)";
            public static readonly string MI_UserUnsubscribe = "注销Fetion服务(&U)";
            /// <summary>
            /// Startup failures for registering controls and loading the configuration.
            /// MsgFailedRegisterHotkey shows the hotkey in full-width parentheses through {0}.
            /// </summary>
            public static readonly string MsgFailedRegDynamicGifCtl = "注册动画控件失败，请与您的系统管理员联系！";
            public static readonly string MsgFailedRegisterHotkey = "注册显示主窗口热键（{0}）失败！";
            public static readonly string MsgFailedRegSensMon = "注册SensMon控件失败，请与您的系统管理员联系！";
            public static readonly string MsgFailedToLoadConfiguration = "加载配置信息失败，请重新按照程序！";
            /// <summary>
            /// Tooltips for the coloured ringback-tone button and the buddy-list button.
            /// </summary>
            public static readonly string TipColorRbt = "彩铃";
            public static readonly string TipContactList = "好友列表";
        }

        /// <summary>
        /// Captions for the general settings page. CkAutoHide stops mid-sentence and lbAutoHide
        /// starts with 秒后, so with a seconds value placed between them the two read as one
        /// sentence: "主窗口在不使用" + 30 + "秒后自动隐藏".
        /// </summary>
        public static class GerneralSetting
        {
            public static readonly string CkAutoHide = "主窗口在不使用";
            public static readonly string CkAutoLogin = "自动登录";
            public static readonly string CkAutoStartup = "登录Windows(R)时自动启动客户端";
            public static readonly string CkPopupMainWnd = "程序启动的时候弹出主窗口";
            public static readonly string CkTopMost = "主窗口总在最前面";
            public static readonly string lbAutoHide = "秒后自动隐藏";
            public static readonly string LbLogin = "登录";
            public static readonly string LbWindows = "窗口设置";
        }

        /// <summary>
        /// Placeholder shown as the first entry of a category picker before anything is chosen.
        /// </summary>
        public static class GroupCategory
        {
            public static readonly string PleaseSelect = "请选择...";
        }

        /// <summary>
        /// CreateDatePrefix, a date, CreateDateSufix, a count and Day join into one line: "创建于" +
        /// date + ",生命期为" + 30 + "天". The suffix begins with an ASCII comma.
        /// </summary>
        public static class GroupOptions
        {
            public static readonly string BasicInfo = "基本资料";
            public static readonly string CreateDatePrefix = "创建于";
            public static readonly string CreateDateSufix = ",生命期为";
            public static readonly string Day = "天";
            public static readonly string ExtendInfo = "扩展资料";
            public static readonly string MessegeSetting = "短信和消息设置";
            public static readonly string OptionFormTitle = "群设置";
        }

        /// <summary>
        /// Captions for the hotkey page. rbDefaultHotkey names Alt + . in its text, so changing the
        /// default key also means editing this caption.
        /// </summary>
        public static class Hotkey
        {
            public static readonly string gbCaptureScreen = "屏幕截图";
            public static readonly string gbHKBossKey = "隐藏飞信";
            public static readonly string gpSendMsg = "发送消息";
            public static readonly string gpShowMw = "显示主窗口";
            public static readonly string lbUseHotKey = "使用热键";
            /// <summary>
            /// {0} is the hotkey the user chose, shown in ASCII parentheses.
            /// </summary>
            public static readonly string MsgInvalidHotKey = "您设置的热键({0})可能被系统所使用，请设置其他热键！";
            public static readonly string rbDefaultHotkey = "默认热键  Alt + .";
            public static readonly string rbNoHotKey = "不使用热键";
            /// <summary>
            /// The two send-key choices: Ctrl + Enter or Enter alone.
            /// </summary>
            public static readonly string rbSendByCtrlEnter = "按 Ctrl + Enter 键发送消息";
            public static readonly string rbSendByEnter = "按 Enter 键发送消息";
            public static readonly string rbUseHotkey = "使用热键";
        }

        /// <summary>
        /// Text for phone voice-chat invitations and sessions. CancelInvite and DeclineInvite hold
        /// identical text.
        /// </summary>
        public static class IVR
        {
            public static readonly string Accept = "接受邀请";
            public static readonly string CancelInvite = "取消邀请";
            public static readonly string DeclineInvite = "取消邀请";
            public static readonly string Inviting = "邀请中";
            /// <summary>
            /// {0} is the number of seconds before the invitation is cancelled automatically: 30
            /// gives "同意(30秒后自动取消)".
            /// </summary>
            public static readonly string MsgAcceptButton = "同意({0}秒后自动取消)";
            public static readonly string MsgBeInviteIVR = "{0}的邀请";
            public static readonly string MsgCanNotMuliIVR = "不能同时开启多个IVR会话!";
            public static readonly string MsgCanNotStart = "至少有一个参与者才能够开始IVR会话!";
            public static readonly string MsgConfirmExistIVR = "您已经开始了一个手机语聊，确认要关闭之前的吗?";
            public static readonly string MsgConfirmStartIVR = "确认要开始IVR会话吗?";
            public static readonly string MsgCurrentIVR = "当前会话";
            public static readonly string MsgDecline = "拒绝";
            /// <summary>
            /// {0} is the maximum number of participants; MsgCanNotStart covers the case with none.
            /// </summary>
            public static readonly string MsgSelectIVRContacts = "请选择IVR会话的参与者，参与者的个数不能超过{0}个";
            public static readonly string OverTime = "邀请超时";
        }

        /// <summary>
        /// Texts for the update notification and prompt windows. All take the product name through
        /// {0} except PromptWindow_CloseText and the two list-view column headers.
        /// NotifyWindow_TitleFormat and PromptWindow_TitleFormat hold identical text.
        /// </summary>
        public static class LiveUpdate
        {
            /// <summary>
            /// Two progress titles with the same layout, one for upgrading and one for optimizing.
            /// </summary>
            public static readonly string DefaultAppStartTitleFormat = "正在升级您的 {0} ，请稍候 ...";
            public static readonly string DefaultAppStartTitleFormat_2 = "正在优化您的 {0} ，请稍候 ...";
            public static readonly string NotifyWindow_Description = "可以升级您的 {0} 了\r\n点击查看新组件 ...";
            public static readonly string NotifyWindow_TitleFormat = "可以升级您的 {0} 了";
            public static readonly string PromptWindow_CloseText = "下次启动时再升级";
            public static readonly string PromptWindow_ListViewHeaderText_Description = "描述";
            public static readonly string PromptWindow_ListViewHeaderText_Module = "组件";
            public static readonly string PromptWindow_RebootTextFormat = "现在就重新启动 {0}";
            public static readonly string PromptWindow_TextFormat = "下列需要升级的组件已下载完毕，您重新启动一次 {0} 就会自动升级。";
            public static readonly string PromptWindow_TitleFormat = "可以升级您的 {0} 了";
        }

        /// <summary>
        /// Labels and prompts for message-history settings.
        /// </summary>
        public static class MessageHistory
        {
            public static readonly string BtnClearAllHistory = "清除消息历史";
            public static readonly string BtnViewAllHistory = "查看所有的消息历史";
            public static readonly string ChkAutoShowRecentHistory = "新建会话窗口时自动显示最近的消息历史";
            public static readonly string ChkSaveHistory = "是，保存所有的消息历史";
            public static readonly string MessageSetting = "消息历史保存设置";
            public static readonly string MsgClearSuccessfully = "消息历史已成功清除！";
            public static readonly string MsgHistorySearchTip = "请输入搜索关键字...";
            public static readonly string SaveHistoryQuestion = "您是否希望保存所有您收发的信息？";
        }

        /// <summary>
        /// Status suffixes for mobile buddies; unlike those in the Buddy class, all three are
        /// wrapped in parentheses.
        /// </summary>
        public static class MobileBuddy
        {
            public static readonly string PostfixAgree = "(新增好友)";
            public static readonly string PostfixReject = "(对方拒绝)";
            public static readonly string PostfixWaiting = "(等待对方同意添加为好友)";
            public static readonly string SetInfoFailed = "设置手机好友资料失败";
        }

        /// <summary>
        /// Results of the network diagnosis steps. Texts ending in 跳过此步 report a step that could
        /// not run and was skipped.
        /// </summary>
        public static class NetworkDetect
        {
            public static readonly string AclPermissionDenied = "没有足够的权限获取Internet Explorer(R)的脱机设置，跳过此步！";
            public static readonly string CanNoConnectSocksProxy = "无法连接到SOCKS代理服务器，请确认代理服务器可用！";
            /// <summary>
            /// {0} is the name that could not be resolved.
            /// </summary>
            public static readonly string CanNotParse = "{0}无法解析！";
            public static readonly string CanNotReadHostFile = "没有足够的权限读取本地主机文件！";
            public static readonly string CanNotValiPassword = "无法验证用户名和密码！";
            public static readonly string ErrorOccour = "诊断过程中发生错误，跳过此步！";
            public static readonly string HostFileNotExist = "主机文件不存在！";
            /// <summary>
            /// The HTTP and SOCKS proxy results come in pairs: not configured, not enabled,
            /// connection failed and connection succeeded.
            /// </summary>
            public static readonly string HttpProxyNotEnabled = "您没有启用HTTP代理";
            public static readonly string HttpProxyNotPassed = "无法通过HTTP代理服务器连接到系统应用服务器！";
            public static readonly string HttpProxyPassed = "HTTP代理服务器连接成功！";
            public static readonly string IeNotOffline = "没有设置脱机工作！";
            public static readonly string IeOffline = "您的Internet Explorer(R)现在设置为脱机，无法进行网络连接！";
            public static readonly string NoAdapter = "无可用网卡！";
            public static readonly string NoGateWay = "没有检测到网关，跳过此步！";
            public static readonly string NoHttpProxy = "您没有设置HTTP代理";
            public static readonly string NoSocksProxy = "您没有设置SOCKS代理";
            public static readonly string PlatformNotSupport = "操作系统不支持，跳过此步！";
            public static readonly string SocksProxyNoResponse = "SOCKS代理服务无响应！";
            public static readonly string SocksProxyNotEnabled = "您没有启用Socks代理服务器";
            public static readonly string SocksProxyNotPassed = "无法连接SOCKS代理服务器！";
            public static readonly string SocksProxyNotWork = "无法通过SOCKS代理服务器连接到系统应用服务器！";
            public static readonly string SocksProxyWorked = "成功通过SOCKS代理服务器建立与系统应用服务器的连接！";
            public static readonly string WrongPassForSocksProxy = "用户名或密码不正确，无法通过SOCKS代理服务器验证！";
        }

        /// <summary>
        /// Labels, prompts and test results for the network connection page.
        /// </summary>
        public static class NetworkSettingOption
        {
            public static readonly string ConnectionDetect = "网络情况诊断";
            public static readonly string ConnectionSetting = "网络连接设置";
            public static readonly string ConnectionStatus = "网络连接状态";
            public static readonly string HttpProxy = "HTTP 代理";
            public static readonly string IEProxy = "使用 Microsoft(R) Internet Explorer 的代理设置";
            /// <summary>
            /// Help texts for the three proxy modes: direct TCP, IE proxy settings with optional
            /// credentials, and a manually entered HTTP proxy.
            /// </summary>
            public static readonly string PromptTcpSetting = "直接连接到服务器，不使用代理。 在网络情况允许时，这是最稳定的连接方式。";
            public static readonly string PromptUseIeProxySetting = "请在 Internet Explorer 中设置 HTTP 代理服务器和端口。 如需指定用户名和密码，请在此处填写。";
            public static readonly string PromptUseManualProxySetting = "请在此处填写 HTTP 代理服务器的地址和端口，有的服务器可能会需要身份验证。";
            /// <summary>
            /// Progress and result texts for the navigation test.
            /// </summary>
            public static readonly string QueryNatigatorFailed = "导航连接失败";
            public static readonly string QueryNavigator = "正在测试导航 ...";
            public static readonly string QueryNavigatorSuccessed = "导航测试成功";
            public static readonly string SaveConnectionLog = "保存网络连接日志";
            public static readonly string ServerPassword = "密\u3000码";
            public static readonly string ServerPort = "端口";
            public static readonly string ServerUrl = "服务器";
            public static readonly string ServerUserName = "用户名";
            public static readonly string SocksProxy = "SOCKS 代理";
            public static readonly string SocksProxyHostEmpty = "您尚未设置 SOCKS 服务器地址！";
            public static readonly string SocksProxyHostError = "SOCKS 代理服务器地址不正确！";
            public static readonly string SocksProxyPortError = "SOCKS 代理服务端口号不正确！";
            public static readonly string TcpDirectly = "直接连接";
            public static readonly string Test = "测试";
            /// <summary>
            /// Connection test results, including the case of a proxy that cannot make HTTPS
            /// connections.
            /// </summary>
            public static readonly string TestConnectionAllSuccessed = "连接测试成功，您可以使用该方式登录";
            public static readonly string TestConnectionFailed = "连接通信服务器失败，请检查各项设置是否正确";
            public static readonly string TestConnectionHttpsNotSupported = "您填写的代理服务器不支持安全连接(HTTPS)，请与系统管理员联系确认您的网络设置";
            public static readonly string TestConnectionSuccessed = "连接通信服务器成功";
            public static readonly string TestConnectServer = "正在连接通信服务器...";
            public static readonly string TestHttpConnection_Prompt1 = "您不需要使用代理便可以连接成功";
            public static readonly string UseIeProxySetting = "使用 IE 的代理";
            public static readonly string UseManualProxySetting = "自定义";
        }

        /// <summary>
        /// Texts for toast-style notifications about buddies coming online and replies to add-buddy
        /// requests.
        /// </summary>
        public static class NotifyWindow
        {
            public static readonly string AddBuddyResult_Agree = "同意添加为好友";
            public static readonly string AddBuddyResult_Main_MobileNo = "手机号";
            /// <summary>
            /// Takes a name, a number and a third value that follows the closing parenthesis with
            /// no separator: ("X", "123", AddBuddyResult_Agree) gives "X(Lornelix 号123)同意添加为好友".
            /// </summary>
            public static readonly string AddBuddyResult_Main_SID = "{0}(Lornelix 号{1}){2}";
            public static readonly string AddBuddyResult_Reject = "拒绝成为您的好友";
            public static readonly string AddBuddyResult_Title = "反馈";
            public static readonly string Online = "{0}上线了";
            /// <summary>
            /// Online takes a name; Online_Ex also takes the status after 状态为.
            /// </summary>
            public static readonly string Online_Ex = "{0}上线了，状态为{1}";
        }

        /// <summary>
        /// The explanation and period choices for turning off SMS delivery. The fields are declared
        /// in alphabetical order, not by duration: forever, 24 hours, one week, three days.
        /// </summary>
        public static class OfflineSmsSetting
        {
            public static readonly string lbConfirm = "您在这里可以设置不接收短信，并且能够制定一个时间期限。在这期间，您不会收到来自飞信的短信，但不影响您登录飞信的客户端接收消息。您希望这段时间是：";
            public static readonly string RbForever = "永远";
            public static readonly string RbOneDay = "24小时";
            public static readonly string RbOneWeek = "一周";
            public static readonly string RbThreeDays = "三天";
        }

        /// <summary>
        /// Titles for the settings dialog. Ps texts name personal pages and Ss texts name system
        /// pages; PersonalSetting and SystemSetting name the two groups.
        /// </summary>
        public static class Options
        {
            public static readonly string OptionFormTitle = "设置";
            public static readonly string PersonalSetting = "个人设置";
            public static readonly string PreviewSound = "点击这里试听您所设定的声音";
            public static readonly string PsAuthorization = "权限设置";
            public static readonly string PsBlakList = "黑名单管理";
            public static readonly string PsExInfo = "扩展资料";
            public static readonly string PsGeneral = "基本资料";
            public static readonly string PsPassword = "安全选项";
            public static readonly string PsPermission = "权限设置";
            public static readonly string PsPortrait = "修改头像";
            public static readonly string PsPrivacy = "真实资料";
            public static readonly string SsApearance = "外观设置";
            public static readonly string SsBlackList = "黑名单";
            public static readonly string SsFile = "移动文件传输";
            public static readonly string SsGeneral = "基本设置";
            public static readonly string SsHistory = "消息设置";
            public static readonly string SsHotkey = "热键设置";
            public static readonly string SsLongSmsSetting = "短信类型";
            public static readonly string SsNetwork = "网络设置";
            public static readonly string SsPresence = "状态与回复";
            public static readonly string SsSound = "声音和通知";
            public static readonly string SystemSetting = "系统设置";
            public static readonly string TitleInvalidInput = "输入错误";
            /// <summary>
            /// Takes the lower and then the upper bound: (1, 99) gives "输入值应该介于1和99之间！".
            /// </summary>
            public static readonly string ValueOutOfRange = "输入值应该介于{0}和{1}之间！";
        }

        /// <summary>
        /// Labels for the password page. The 6 to 16 character rule in PasswordRules also appears
        /// in PersonalInfo.NewPasswordLengthInvalid and User.MsgForgetPass, so all three texts must
        /// be edited when the rule changes.
        /// </summary>
        public static class Password
        {
            public static readonly string BtnChangePassword = "修改密码";
            public static readonly string EmptyPasswordTipText = "请输入密码...";
            public static readonly string GbPasswordSecurity = "密码安全";
            /// <summary>
            /// Eight asterisks shown in place of a password.
            /// </summary>
            public static readonly string ModifyPasswordTipOfPasswordEdit = "********";
            public static readonly string NewPassword = "新密码";
            public static readonly string OldPassword = "旧密码";
            public static readonly string PasswordRules = "注意：密码须为6至16个数字、字母和符号组合字符，且必须同时包括字母和数字；\r\n密码不能为中文或全角字符。";
            public static readonly string ReNewPassword = "新密码确认";
        }

        /// <summary>
        /// Texts for voice-chat permission choices and for permission errors. Each get or set
        /// operation has a plain message plus _400, _404 and _500 variants that add a reason after
        /// a full-width colon; _EmptyObject repeats the plain global-set text.
        /// </summary>
        public static class Permission
        {
            public static readonly string Ivr_NeedApply = "需向我申请";
            public static readonly string Ivr_Permit = "可直接呼叫我";
            public static readonly string Ivr_Reject = "拒绝";
            public static readonly string Ivr_Tooltip = "友情提示：和您的好友手机聊天，免长途话费";
            public static readonly string Keep_Secret = "保密";
            public static readonly string Msg_GetContactPermissionFailed = "获取联系人授权失败";
            public static readonly string Msg_GetContactPermissionFailed_400 = "获取联系人授权失败：请求格式错误";
            public static readonly string Msg_GetContactPermissionFailed_404 = "获取联系人授权失败：用户不存在";
            public static readonly string Msg_GetContactPermissionFailed_500 = "获取联系人授权失败：服务器内部错误";
            public static readonly string Msg_GetGlobalPermissionFailed = "获取全局授权失败";
            public static readonly string Msg_GetGlobalPermissionFailed_400 = "获取全局授权失败：请求格式错误";
            public static readonly string Msg_GetGlobalPermissionFailed_404 = "获取全局授权失败：用户不存在";
            public static readonly string Msg_GetGlobalPermissionFailed_500 = "获取全局授权失败：服务器内部错误";
            public static readonly string Msg_SetContactPermissionFailed = "设置联系人授权失败";
            public static readonly string Msg_SetContactPermissionFailed_400 = "设置联系人授权失败：请求格式错误";
            public static readonly string Msg_SetContactPermissionFailed_404 = "设置联系人授权失败：用户不存在";
            public static readonly string Msg_SetContactPermissionFailed_500 = "设置联系人授权失败：服务器内部错误";
            public static readonly string Msg_SetUserGlobalPermissionFailed = "设置全局授权失败";
            public static readonly string Msg_SetUserGlobalPermissionFailed_400 = "设置全局授权失败：请求格式错误";
            public static readonly string Msg_SetUserGlobalPermissionFailed_404 = "设置全局授权失败：用户不存在";
            public static readonly string Msg_SetUserGlobalPermissionFailed_500 = "设置全局授权失败：服务器内部错误";
            public static readonly string Msg_SetUserGlobalPermissionFailed_EmptyObject = "设置全局授权失败";
            public static readonly string Open_Everyone = "对所有人公开";
        }

        /// <summary>
        /// Labels and validation messages for the user's own profile and password change.
        /// </summary>
        public static class PersonalInfo
        {
            public static readonly string ElseEmail = "其他电子邮件";
            /// <summary>
            /// Of the MsgChangePassword fields, _200 reads as success and every other one holds the
            /// same failure text.
            /// </summary>
            public static readonly string MsgChangePassword_200 = "修改密码成功！";
            public static readonly string MsgChangePassword_400 = "修改密码失败！";
            public static readonly string MsgChangePassword_404 = "修改密码失败！";
            public static readonly string MsgChangePassword_500 = "修改密码失败！";
            public static readonly string MsgChangePassword_Failed = "修改密码失败！";
            public static readonly string MsgConfirmOverride = "确认用联系人的资料来覆盖吗?";
            public static readonly string MsgDateTimeError = "时间格式不正确！";
            /// <summary>
            /// The format hint name@server is literal text, not a placeholder.
            /// </summary>
            public static readonly string MsgEmailInvalid = "电子邮件的格式应该是：name@server！";
            public static readonly string MsgEmailLengthInvalid = "电子邮件不能超过{0}字符！";
            /// <summary>
            /// The age range 1-99 is written into the text, unlike the length limits nearby, which
            /// take their limit through {0}.
            /// </summary>
            public static readonly string MsgInvalidAge = "年龄应该在1-99之间";
            public static readonly string MsgNicknameNotEmpty = "昵称不能为空！";
            public static readonly string MsgNicknameReserved = "昵称不能为“{0}”！";
            public static readonly string MsgNicknameTooLong = "昵称不能超过{0}字符！";
            public static readonly string MsgPleaseInputName = "请输入用户名";
            /// <summary>
            /// MsgProvinceCity joins two values with a slash, and MsgProvinceOrCity shows one of
            /// them by itself.
            /// </summary>
            public static readonly string MsgProvinceCity = "{0}/{1}";
            public static readonly string MsgProvinceOrCity = "{0}";
            public static readonly string MsgTooLongProfile = "个人简介应该不超过{0}字符！";
            public static readonly string NewPasswordConfirmNotEmpty = "请再次输入新密码！";
            public static readonly string NewPasswordDiff = "新密码两次输入不一致！";
            /// <summary>
            /// Password validation messages: character classes, length, empty input, mismatch,
            /// reuse of the old password, and a wrong old password.
            /// </summary>
            public static readonly string NewPasswordInvalid = "密码要求使用字母、数字等字符，不允许使用中文、控制字符、空格！";
            public static readonly string NewPasswordLengthInvalid = "密码长度要求在6-16个字符之间";
            public static readonly string NewPasswordNotEmpty = "请输入新密码！";
            public static readonly string NewPasswordSameAsOld = "新密码与旧密码相同！";
            /// <summary>
            /// Nickname text for a guest user.
            /// </summary>
            public static readonly string NicknameGuest = "游客";
            public static readonly string OldPasswordNotCorrect = "旧密码不正确！";
            public static readonly string OldPasswordNotEmpty = "请输入旧密码！";
            public static readonly string PersonalEmail = "个人电子邮件";
            public static readonly string TipRealName = "您的个人身份是保密资料，不会被别人看到";
            public static readonly string WorkEmail = "工作电子邮件";
        }

        /// <summary>
        /// Errors for uploading a portrait: file too large, upload failed, invalid file format.
        /// </summary>
        public static class Portrait
        {
            public static readonly string MsgTooBig = "您上传的文件大小超过规定限制，请调整后重新上传。";
            public static readonly string UploadFailed = "上传头像失败，请稍后重试！";
            public static readonly string UploadIvalidPortrait = "头像文件有误，请检查文件格式是否正确！";
        }

        /// <summary>
        /// Presence menu items. Away, busy, invisible, offline and online carry access keys;
        /// be-right-back, meeting, on the phone and out to lunch do not.
        /// </summary>
        public static class Presence
        {
            public static readonly string MI_Away = "离开(&A)";
            public static readonly string MI_BeRightBack = "马上回来";
            public static readonly string MI_Busy = "忙碌(&B)";
            public static readonly string MI_Invisible = "隐身(&I)";
            public static readonly string MI_Meeting = "会议中";
            /// <summary>
            /// Two SMS items: receive messages by SMS after signing out, or stop receiving SMS.
            /// </summary>
            public static readonly string MI_MessageBySms = "注销登录后，通过短信接收消息(&S)";
            public static readonly string MI_MessageNotBySms = "不接收短信(&F)...";
            public static readonly string MI_OfflineLogin = "脱机(&L)";
            public static readonly string MI_Online = "在线(&O)";
            public static readonly string MI_OnThePhone = "接听电话";
            public static readonly string MI_OutToLunch = "外出用餐";
            public static readonly string MI_SetCustomizePresence = "设置自定义状态(&C)...";
            public static readonly string MsgChangeFailed = "修改用户状态失败！";
            /// <summary>
            /// {0} is the character limit for a mood phrase.
            /// </summary>
            public static readonly string MsgMoodPhraseTooLong = "心情短语不能超过{0}字符！";
        }

        /// <summary>
        /// Errors for scheduled SMS, with nested classes for the delete, list and set operations.
        /// DeleteSms.Err_409 and DeleteSms.Err_Default hold identical text.
        /// </summary>
        public static class SchduleSms
        {
            public static readonly string Error400 = "请求格式错误。";
            public static readonly string Error500 = "服务器内部错误。";

            public static class DeleteSms
            {
                public static readonly string Err_400 = "删除失败:请求格式错误。";
                public static readonly string Err_404 = "删除失败:未找到要删除的定时短信。。";
                public static readonly string Err_409 = "删除失败。";
                public static readonly string Err_500 = "删除失败:服务器内部错误。";
                public static readonly string Err_Default = "删除失败。";
            }


            /// <summary>
            /// Messages for a failed fetch and for finding no scheduled SMS.
            /// </summary>
            public static class GetSmsList
            {
                public static readonly string Err_Default = "获取定时短信失败。";
                public static readonly string Err_NotFound = "没有找到您的定时短信";
            }



            /// <summary>
            /// Error messages for scheduling an SMS: too many receivers, daily, monthly and unsent
            /// limits reached, a time already taken, and a time outside the allowed range.
            /// </summary>
            public static class SetSms
            {
                public static readonly string Err_Default = "设置定时短信失败。";
                public static readonly string Err_receiver_num_limit = "您设定的接收人数量超过允许范围。";
                public static readonly string Err_sms_daily_limit = "您的定时短信数量已经达到每天的数量上限。";
                public static readonly string Err_sms_monthly_limit = "您的定时短信数量已经达到每月的数量上限。";
                public static readonly string Err_sms_non_send_limit = "您未发送的短信数量已经达到数量上限。";
                public static readonly string Err_sms_send_time = "您设定的时间上已有定时短信。";
                public static readonly string Err_sms_send_time_range_out = "您设定的发送时间超过允许时间范围。";
                public static readonly string Error486 = "您提交的定时短信未能通过服务期的校验。";
            }
        }

        /// <summary>
        /// Text for searching and joining groups. MsgGroupIDLength takes the minimum and then the
        /// maximum length, and MsgGroupJoin_AllReject takes the group name and the group number
        /// shown in full-width parentheses.
        /// </summary>
        public static class SearchPersonalGroup
        {
            public static readonly string Attention_AllAgree = "注：该群可直接加入";
            public static readonly string Attention_AllReject = "注：该群目前不允许加入";
            public static readonly string Attention_NeedApprove = "注：该群需要身份验证后才可以加入";
            public static readonly string FoundNoneMember = "没有搜索到目标群成员";
            public static readonly string MsgGroupIDCannotEmpty = "群号码不能为空";
            public static readonly string MsgGroupIDLength = "群号码必须为{0}-{1}个字符";
            public static readonly string MsgGroupJoin_AllReject = "{0}（{1}）设置为拒绝所有加入申请，您不能加入！";
            public static readonly string MsgInvalidGroupID = "群号码输入错误";
            /// <summary>
            /// The next button reads 加入 on the last step and 下一步 before it.
            /// </summary>
            public static readonly string NextButtonText_Finish = "加入";
            public static readonly string NextButtonText_Next = "下一步";
            /// <summary>
            /// ValidateType texts answer whether joining needs approval: AllAgree shows no (否),
            /// NeedApprove shows yes (是), and AllReject has its own phrase.
            /// </summary>
            public static readonly string ValidateType_AllAgree = "否";
            public static readonly string ValidateType_AllReject = "全部拒绝";
            public static readonly string ValidateType_NeedApprove = "是";
        }

        /// <summary>
        /// Service names that are passed into the {0} of the subscribe and unsubscribe patterns,
        /// plus messages for failed deregistration and subscription.
        /// </summary>
        public static class Services
        {
            public static readonly string ServiceName_FriendMatching = "速配交友";
            public static readonly string ServiceName_Galrotro = "与沃达丰互通";
            public static readonly string UnregisterFailed = "注销Fetion服务失败";
            public static readonly string GalrotroSubscribeFailed = "开通与沃达丰互通服务失败";
        }

        /// <summary>
        /// Caption and tip for the theme picker.
        /// </summary>
        public static class Theme
        {
            public static readonly string lbTheme = "界面风格";
            public static readonly string lbThemeTip = "选择您喜欢的界面风格";
        }

        /// <summary>
        /// Text for the unregister dialog. lbPromot and UnRegisterFormTitle take the service name
        /// through {0}; the two Msg fields cover an empty password and a wrong one.
        /// </summary>
        public static class UnRegister
        {
            public static readonly string btnUnRegister = "注销";
            public static readonly string lbConfirm = "请输入您的登录密码确认注销服务操作";
            public static readonly string lbPromot = "您确定要注销{0}服务吗？";
            public static readonly string Msg_UnRegister_NoPassword = "请输入您的登录密码！";
            public static readonly string Msg_UnRegister_WrongPassword = "您输入的密码不正确，请检查！";
            public static readonly string UnRegisterFormTitle = "注销{0}服务";
        }

        /// <summary>
        /// The login screen's labels, messages and login progress steps, plus tooltips for the
        /// user's own status area.
        /// </summary>
        public static class User
        {
            public static readonly string EP_LabelConnectNow = "立即连接";
            public static readonly string EP_LabelEraseInfo = "删除";
            public static readonly string EP_LabelForgetPass = "设置密码";
            public static readonly string EP_LabelId = "手机号或Fetion号：";
            public static readonly string EP_LabelNetSetting = "网络设置";
            public static readonly string EP_LabelPass = "密码：";
            public static readonly string EP_LabelProvioning = "注册新用户";
            public static readonly string EP_LabelWelcome = "欢迎使用飞信";
            public static readonly string MsgConnectionClosed = "与服务器的连接中断！";
            /// <summary>
            /// Offline login needs the account to have been verified with the server once before.
            /// </summary>
            public static readonly string MsgConnectSeverValidate = "请连接服务器，验证帐户信息后，才能脱机登录！";
            public static readonly string MsgDeregistered = "您已经从其他终端登录！";
            public static readonly string MsgEmptyId = "请输入手机号或Fetion号！";
            public static readonly string MsgErrorTitle = "输入错误";
            /// <summary>
            /// {0} is the number the password SMS goes to, and \r\n splits the message into an
            /// intro line and two numbered rules.
            /// </summary>
            public static readonly string MsgForgetPass = "您可以使用短信将新密码发送至{0}设置您的飞信登录密码。\r\n1、密码须为6至16个数字字母和符号组合，且必须同时包含字母和数字。\r\n2、密码中不能包含中文字符。";
            public static readonly string MsgInvalidId = "请输入正确的手机号或Fetion号！";
            public static readonly string MsgInvalidPassword = "请输入密码！";
            public static readonly string MsgIsUnicomMobileNo = "请输入中国移动的手机号码！";
            /// <summary>
            /// Status texts for signing in, signing out and not signed in.
            /// </summary>
            public static readonly string MsgLoginning = "登录中...";
            public static readonly string MsgLogouting = "注销中...";
            public static readonly string MsgNotLogedOn = "未登录";
            /// <summary>
            /// Results of subscribing to and unsubscribing from services, and of erasing account
            /// data.
            /// </summary>
            public static readonly string MsgSubscribeGalrotroSuccess = "您已经成功开通与沃达丰互通服务。";
            public static readonly string MsgUnauthorization = "帐号或密码错误！";
            public static readonly string MsgUnsubscribed = "服务已关闭或已被暂停！";
            public static readonly string MsgUnsubscribedSuccess = "您已经成功注销Fetion服务。";
            public static readonly string MsgUnsubscribeGalrotroSuccess = "您已经成功注销与沃达丰互通服务。";
            public static readonly string MsgUserInfoErased = "已成功删除您的帐号信息。";
            public static readonly string SsiCredentialExpired = "用户身份信息失效，请重新登录！";
            /// <summary>
            /// Progress texts for each login step. StepNextReconnect takes a second count: 5 gives
            /// "5 秒后重新连接...".
            /// </summary>
            public static readonly string StepConnectToSipc = "连接通信服务器...";
            public static readonly string StepGetUri = "获取用户标识...";
            public static readonly string StepLoadSysCfg = "加载系统配置...";
            public static readonly string StepLogonSipc = "登录通信服务器...";
            public static readonly string StepLogonSsi = "登录单点登录服务器...";
            public static readonly string StepNextReconnect = "{0} 秒后重新连接...";
            public static readonly string StepRetreiveUserInfo = "获取用户资料...";
            public static readonly string StepSigning = "正在登录中...";
            /// <summary>
            /// Tooltips and tool buttons in the user's own status area: mood phrase, status,
            /// profile and the group tools.
            /// </summary>
            public static readonly string TipMoodPhrase = "修改心情短语";
            public static readonly string TipNickname = "修改状态";
            public static readonly string TipPortrait = "我的个人资料...";
            public static readonly string TipToolFile = "群发文件";
            public static readonly string TipToolIm = "多人会话";
            public static readonly string TipToolIvr = "多人手机语聊";
            public static readonly string TipToolSms = "群发短信";
            public static readonly string UI_EraseMoodPhrase = "清除心情短语";
            /// <summary>
            /// The angle brackets are literal text in the hint, not markup.
            /// </summary>
            public static readonly string UI_MoodPhraseHint = "<请输入心情短语>";
            public static readonly string WaitForNetworkRecover = "等待网络连接恢复...";
        }

        /// <summary>
        /// Captions for the custom window menu commands: close, maximize, minimize and restore.
        /// </summary>
        public static class XFormMenu
        {
            public static readonly string Close = "关闭";
            public static readonly string Maxmize = "最大化";
            public static readonly string Minimize = "最小化";
            public static readonly string Restore = "恢复";
        }

        /// <summary>
        /// Text for adding and managing custom emoticons. Both nested classes have their own OK
        /// caption.
        /// </summary>
        public static class CustomEmotions
        {
            public static class CustomEmotionAdd
            {
                public static readonly string Browse = "浏览…";
                public static readonly string Cancel = "取消";
                /// <summary>
                /// Item1 to Item3 are numbered steps. The continuation lines after \r\n begin with
                /// three spaces, which lines them up under the text that follows "1、" and "2、". The
                /// 50K size limit and 8-character shortcut limit are fixed text.
                /// </summary>
                public static readonly string Item1 = "1、请选择表情图片位置（文件不要超过50K）\r\n   支持jpg，gig，png，bmp格式";
                public static readonly string Item2 = "2、设置表情键盘输入快捷键，8个字符以内\r\n   例如：prz";
                public static readonly string Item3 = "3、设置表情名称（可选）";
                /// <summary>
                /// {0} is the number of emoticons added in one batch; the lines after it begin with
                /// a middle dot.
                /// </summary>
                public static readonly string Item4 = "您批量添加了{0}个自定义表情，飞信将\r\n·系统分配键盘输入快捷键\r\n·使用文件名做表情名称";
                public static readonly string OK = "确定";
                public static readonly string Title = "请按提示添加设置您的自定义表情";
            }

            /// <summary>
            /// Buttons, column headers and the tip for the emoticon manager.
            /// </summary>
            public static class CustomEmotionManager
            {
                public static readonly string Add = "添加表情";
                public static readonly string Delete = "删除表情";
                public static readonly string Edit = "编辑";
                public static readonly string Export = "导出表情…";
                public static readonly string ExportAll = "导出全部表情";
                public static readonly string ExportSelected = "导出选择表情";
                public static readonly string ImageHeaderText = "表情图片";
                public static readonly string Import = "导入表情";
                public static readonly string LastPage = "上一页";
                public static readonly string NameHeaderText = "表情名称";
                public static readonly string NextPage = "下一页";
                public static readonly string OK = "确定";
                public static readonly string ShotCutHeaderText = "快捷方式";
                public static readonly string TitleMessage = "点击“添加表情”按钮，添加你喜欢的图片";
            }
        }

        /// <summary>
        /// Error text for playing coloured ringback tones. EIDetailOfPlay takes an error number and
        /// a detail text, and the other two each take one value; all three split their lines with
        /// \r\n.
        /// </summary>
        public static class InfoOfColorRbt
        {
            public static class ErrorInfoOfColorRbt
            {
                public static readonly string EIDetailOfPlay = "错误号：{0}\r\n详细信息：{1}";
                public static readonly string EIResolveMethod = "无法播放彩铃：\r\n{0}\r\n请与10086联系！";
                public static readonly string EISummaryOfPlay = "播放彩铃错误：\r\n{0}";
            }
        }

        /// <summary>
        /// Unlike the rest of the table, these are const. A const value is copied into each
        /// assembly that uses it at compile time, so changing it requires recompiling those
        /// assemblies; it can also appear in switch cases and attribute arguments.
        /// </summary>
        public static class ChangeColorMenu
        {
            public const string Black = "纯黑本色";
            public const string Blade = "青涩年代";
            public const string Blue = "海洋之心";
            public const string ChangeSkin = "更换界面风格...";
            public const string Default = "默认颜色";
            public const string Green = "森林探险";
            public const string Orange = "动感之橙";
            public const string Pink = "粉可爱";
            public const string Red = "玫瑰之吻";
            public const string Violet = "紫罗兰";
        }

        /// <summary>
        /// Also const, with the same recompile rule; each message breaks into two lines at its
        /// \r\n.
        /// </summary>
        public static class MobileMail
        {
            public const string CantGetMailStatus = "对不起。目前无法获取手机邮箱状态。\r\n请在下次登录客户端后重试。";
            public const string ProvinceNotSupport = "对不起。您所在的省份目前无法通过飞信\r\n使用手机邮箱业务。";
        }
    }
}
