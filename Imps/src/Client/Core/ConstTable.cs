/*
 * Groups the client's fixed strings and numbers into nested static classes, so protocol handling,
 * XML reading and input limits share one set of literals. The groups hold SIP command and event
 * names, SIP and HTTP-style status codes, length caps, date and time patterns, and the names and
 * XPath strings used for XML. Nothing here holds state or runs code. Every member is a const, so
 * its value is copied into each calling assembly at compile time, and changing a value means
 * rebuilding every assembly that uses it. Several constants share a value under different names;
 * they are separate literals, so editing one leaves the other unchanged.
 */
namespace Imps.Client.Core
{
    /// <summary>
    /// Static and made only of nested static classes, so it is never instantiated; callers read
    /// values as ConstTable.Group.Member.
    /// </summary>
    public static class ConstTable
    {
        /// <summary>
        /// File and folder names for custom emotion storage. FileExtension and ThumbFileExtension
        /// have no leading period, so a caller must add one: for id abc they give abc.fce and
        /// abc.thumb. ConfigFileName already carries its own extension.
        /// </summary>
        public static class CustomEmotion
        {
            public const string FileExtension = "fce";
            public const string ThumbFileExtension = "thumb";
            /// <summary>
            /// A single folder name with no separator characters, so it must be combined with a
            /// base directory, for example through Path.Combine, to give a usable path.
            /// </summary>
            public const string ReceiveDictory = "Received";
            public const string ConfigFileName = "map.dat";
        }

        /// <summary>
        /// Lowercase, hyphen-joined tokens for SMS sending errors. Each value is its field name
        /// with the underscores turned into hyphens, so a name can be checked against its value at
        /// a glance. Comparison with == is ordinal and case-sensitive.
        /// </summary>
        public static class ErrorMatchString
        {
            public const string sms_send_time = "sms-send-time";

            public const string sms_daily_limit = "sms-daily-limit";

            public const string sms_monthly_limit = "sms-monthly-limit";

            public const string sms_non_send_limit = "sms-non-send-limit";

            public const string receiver_num_limit = "receiver-num-limit";

            /// <summary>
            /// Begins with the same text as sms_send_time. A test with Contains or StartsWith for
            /// sms-send-time therefore also matches this token, so test the longer token first
            /// where the two must be told apart.
            /// </summary>
            public const string sms_send_time_range_out = "sms-send-time-range-out";
        }

        /// <summary>
        /// Custom .NET format strings. In the date patterns yyyy is a four-digit year and capital
        /// MM the two-digit month, while lowercase mm is minutes. HH is a 24-hour hour, so 3 PM
        /// prints as 15, not 03, and fff in DatetimeFull always prints three digits of
        /// milliseconds.
        /// </summary>
        public static class FormatPattern
        {
            public const string Date = "yyyy-MM-dd";

            public const string Time = "HH:mm:ss";

            /// <summary>
            /// Equals Date and Time joined by one space, but as its own literal, so changing Date
            /// or Time does not change it.
            /// </summary>
            public const string Datetime = "yyyy-MM-dd HH:mm:ss";

            public const string DatetimeFull = "yyyy-MM-dd HH:mm:ss.fff";

            public const string Timespan = "-d.hh:mm:ss";
        }

        /// <summary>
        /// Integer status codes that carry the meanings given in their summaries here, which can
        /// differ from a general HTTP reason phrase for the same number. HC_520 and HC_SuggestRetry
        /// are both 520. A C# switch cannot use two constants of equal value as separate case
        /// labels, so use one name per value.
        /// </summary>
        public static class HttpResponseCodeEx
        {
            /// <summary>
            /// HC_200, HC_400, HC_401 and HC_500 equal SipResponseCode.SC_OK, SC_BadRequest,
            /// SC_Unauthorized and SC_InternalServerError, and HC_520 equals SC_LimitExceeded. They
            /// are still separate constants in separate groups.
            /// </summary>
            public const int HC_200 = 200;
            public const int HC_400 = 400;
            public const int HC_401 = 401;
            public const int HC_415 = 415;
            public const int HC_500 = 500;
            public const int HC_520 = 520;
            /// <summary>
            /// Have no subscribe service - User forbidden
            /// </summary>
            public const int HC_UserForbidden = 403;
            /// <summary>
            /// MobileNo format is wrong
            /// </summary>
            public const int HC_WrongMobileNo = 420;
            /// <summary>
            /// Service already been subscribed.
            /// </summary>
            public const int HC_ServiceSubscribed = 425;
            /// <summary>
            /// Too many retries
            /// </summary>
            public const int HC_TooManyRetries = 423;
            /// <summary>
            /// 验证码错误
            /// </summary>
            public const int HC_WrongSmsValiCode = 427;
            /// <summary>
            /// Disobey Password Policy
            /// </summary>
            public const int HC_DisobeyPasswordPolicy = 428;
            /// <summary>
            /// Suggest Retry
            /// </summary>
            public const int HC_SuggestRetry = 520;
        }

        /// <summary>
        /// Integer length caps for fields; the code does not state the unit. Nine of the eighteen
        /// caps are 64. Profile, Impresa and Note allow 256, Company and CompanyWebsite allow 128,
        /// and CustomerCfg is the largest at 4096.
        /// </summary>
        public static class LengthLimit
        {
            public const int Email = 64;
            public const int NickName = 64;
            public const int Name = 64;
            /// <summary>
            /// OldPass allows 32 while Pass allows 16. A current password of, say, 20 therefore
            /// passes the OldPass cap, but a new one of that length exceeds Pass.
            /// </summary>
            public const int OldPass = 32;
            public const int Pass = 16;
            public const int Profile = 256;
            public const int PresenceDesc = 64;
            public const int Impresa = 256;
            public const int Note = 256;
            public const int Occupation = 64;
            public const int JobTitle = 64;
            public const int Phone = 32;
            public const int Company = 128;
            public const int CompanyWebsite = 128;
            public const int ContactGroupName = 64;
            public const int GroupName = 64;
            public const int LocalName = 64;
            public const int CustomerCfg = 4096;
        }

        /// <summary>
        /// Its single value, -312, is negative, so it cannot equal any of the positive status codes
        /// in the other groups.
        /// </summary>
        public static class ProvsionCode
        {
            public const int ImpsAlreadySubscribed = -312;
        }

        /// <summary>
        /// Service identifiers, compared as exact strings. Galrotro's value is GalrotroFederation,
        /// not the member name, so a comparison with the text Galrotro alone does not match it.
        /// </summary>
        public static class Services
        {
            public const string Imps = "Imps";
            public const string Galrotro = "GalrotroFederation";
            public const string FriendMatching = "FriendMatching";
        }

        /// <summary>
        /// Mixes PascalCase command names such as GetContactList, lowercase hyphenated names such
        /// as keep-alive and system-message, and MIME content types. Comparison with == is ordinal,
        /// so case matters: Presence holds presence, while SetPresence holds SetPresence. AddBuddy,
        /// DeleteBuddy, AddMobileBuddy, DeleteMobileBuddy, DeleteChatFriend, AddToBlacklist and
        /// RemoveFromBlacklist repeat XmlAttrValue entries as independent literals.
        /// </summary>
        public static class SipCommand
        {
            public const string AddToBlacklist = "AddToBlacklist";
            public const string AddParticipant = "AddParticipant";
            public const string AddBuddy = "AddBuddy";
            public const string AddMobileBuddy = "AddMobileBuddy";
            public const string AddChatFriend = "AddChatFriend";
            public const string BeMatched = "be-matched";
            public const string CreateBuddyList = "CreateBuddyList";
            public const string Contact = "contact";
            public const string CreateTemporaryGroup = "CreateTemporaryGroup";
            public const string DeleteBuddy = "DeleteBuddy";
            public const string DeleteBuddyList = "DeleteBuddyList";
            public const string DeleteMobileBuddy = "DeleteMobileBuddy";
            public const string DeleteChatFriend = "DeleteChatFriend";
            public const string GetContactList = "GetContactList";
            public const string GetPersonalInfo = "GetPersonalInfo";
            public const string GetGlobalPermission = "GetGlobalPermission";
            public const string GetContactPermission = "GetContactPermission";
            public const string GetFinalPermission = "GetFinalPermission";
            public const string GetContactsInfo = "GetContactsInfo";
            public const string GetPresence = "GetPresence";
            public const string GetAddBuddyHistory = "GetAddBuddyHistory";
            public const string GetLocalContactsInfo = "GetLocalContactsInfo";
            public const string GetOfflineMessages = "GetOfflineMessages";
            public const string GetScore = "GetScore";
            public const string HandleContactRequest = "HandleContactRequest";
            public const string InviteMobileUser = "InviteMobileUser";
            public const string Presence = "presence";
            public const string Permission = "permission";
            public const string Registration = "registration";
            public const string RemoveFromBlacklist = "RemoveFromBlacklist";
            public const string SendOfflineMessage = "SendOfflineMessage";
            public const string SetPresence = "SetPresence";
            public const string SetPersonalInfo = "SetPersonalInfo";
            public const string SetPersonalConfig = "SetPersonalConfig";
            public const string SetPassword = "SetPassword";
            public const string SetBuddyLists = "SetBuddyLists";
            public const string SetBuddyListInfo = "SetBuddyListInfo";
            public const string SetBuddyInfo = "SetBuddyInfo";
            public const string SetMobileBuddyInfo = "SetMobileBuddyInfo";
            public const string SendSMS = "SendSMS";
            public const string SetGlobalPermission = "SetGlobalPermission";
            public const string SetContactPermission = "SetContactPermission";
            /// <summary>
            /// XmlItems holds the strings schedule-sms and schedule-sms-list under NN_Schedule_Sms
            /// and NN_Schedule_Sms_List.
            /// </summary>
            public const string SSSetScheduleSms = "SSSetScheduleSms";
            public const string SSGetScheduleSmsList = "SSGetScheduleSmsList";
            public const string SSGetScheduleSms = "SSGetScheduleSms";
            public const string SSDeleteScheduleSms = "SSDeleteScheduleSms";
            public const string SSUpdateScheduleSms = "SSUpdateScheduleSms";
            public const string SystemMessage = "system-message";
            public const string AutoReply = "auto-reply";
            public const string SendCatSMS = "SendCatSMS";
            public const string CatMsg = "CatMsg";
            public const string SaveHistory = "SaveHistory";
            public const string DisableSaveHistory = "DisableSaveHistory";
            public const string ShareContent = "ShareContent";
            public const string SubscribeService = "SubscribeService";
            public const string UnsubcribeIIC = "UnsubcribeIIC";
            public const string UnsubscribeService = "UnsubscribeService";
            /// <summary>
            /// Htmlfragment, TextXml and TextPlain hold MIME content types rather than command
            /// names. TextPlain and Htmlfragment share their names with MessageContentType members,
            /// but nothing here maps one to the other.
            /// </summary>
            public const string Htmlfragment = "text/html-fragment";
            public const string TextXml = "text/xml";
            public const string TextPlain = "text/plain";
            public const string Multiparty = "multiparty";
            public const string Nudge = "nudge";
            public const string KeepAlive = "keep-alive";
            public const string CCToSms = "CCToSms";
        }


        /// <summary>
        /// Reason-phrase text for SIP status lines. Each ReasonPhrase member holds the standard SIP
        /// phrase for the code in its name, such as 420 Bad Extension and 421 Extension Required,
        /// and OK goes with 200.
        /// </summary>
        public static class SipReasonPhrase
        {
            public const string OK = "OK";
            public const string ReasonPhrase421 = "Extension Required";
            public const string ReasonPhrase202 = "Accepted";
            public const string ReasonPhrase420 = "Bad Extension";
        }

        /// <summary>
        /// Integer codes from 100 to 522 in the first region. Provisional replies are 1xx, success
        /// 2xx, client errors 4xx and server errors 5xx, so code &gt;= 200 &amp;&amp; code &lt; 300
        /// identifies success. SC_Forbidden and SC_403 are both 403, and SC_Conflict and SC_409 are
        /// both 409, so only one of each pair can be a case label in a switch.
        /// </summary>
        public static class SipResponseCode
        {
            #region Sip Response set.
            public const int SC_OK = 200;
            public const int SC_Trying = 100;
            public const int SC_Ringing = 180;
            public const int SC_Queued = 182;
            public const int SC_SessionProgress = 183;
            public const int SC_BadRequest = 400;
            public const int SC_Unauthorized = 401;
            public const int SC_Forbidden = 403;
            public const int SC_403 = 403;
            public const int SC_409 = 409;
            public const int SC_NotFound = 404;
            public const int SC_MethodNotAllowed = 405;
            public const int SC_NotAcceptable = 406;
            public const int SC_ProxyAuthenticationRequired = 407;
            public const int SC_RequestTimeout = 408;
            public const int SC_Conflict = 409;
            public const int SC_BadExtension = 420;
            public const int SC_460 = 460;
            public const int SC_EmptyNotAllowed = 461;
            public const int SC_486 = 486;
            public const int SC_InternalServerError = 500;
            public const int SC_NotImplemented = 501;
            public const int SC_BadGateway = 502;
            public const int SC_ServiceUnavailable = 503;
            public const int SC_ServerTimeout = 504;
            public const int SC_VersionNotSupported = 505;
            public const int SC_MessageTooLarge = 513;
            public const int SC_LimitExceeded = 520;
            public const int SC_DataDuplicated = 521;
            public const int SC_NotProvisioning = 522;
            #endregion

            #region Client local defined.
            /// <summary>
            /// 900 and 901 lie above 699, the top of the SIP response range, so they cannot equal a
            /// status sent by a server. A failure check such as code &gt;= 400 &amp;&amp; code &lt;
            /// 700 does not catch them; test them by value.
            /// </summary>
            public const int SC_SendFailed = 900;
            public const int SC_WaitResponseTimeout = 901;
            #endregion
        }

        /// <summary>
        /// Lowercase tokens; comparison with == against them is case-sensitive.
        /// </summary>
        public static class SipXmlContent
        {
            public const string Accpet = "accept";
            public const string Cancel = "cancel";
            public const string Request = "request";
        }



        #region Used In Lornelix

        /// <summary>
        /// Two chars for building and splitting permission-point text. With them, a=1;b=0 splits on
        /// ';' into a=1 and b=0, and each of those splits on '=' into a name and a value. Being
        /// chars, they can be passed straight to string.Split.
        /// </summary>
        public static class Separator
        {
            public const char PermissionPointName_Separator = ';';
            public const char PermissionPointValue_Separator = '=';
        }

        #endregion

        #region Xml Schema
     
        public static class XmlAttrValue
        {
            public const string AddBuddy = "AddBuddy";
            public const string CRBT = "CRBT";
            public const string UpdateBuddy = "UpdateBuddy";
            public const string DeleteBuddy = "DeleteBuddy";
            public const string AddMobileBuddy = "AddMobileBuddy";
            public const string UpdateMobileBuddy = "UpdateMobileBuddy";
            public const string DeleteMobileBuddy = "DeleteMobileBuddy";
            public const string DeleteChatFriend = "DeleteChatFriend";
            public const string AddToBlacklist = "AddToBlacklist";
            public const string RemoveFromBlacklist = "RemoveFromBlacklist";
            public const string AddBuddyApplication = "AddBuddyApplication";
            public const string SmsInviteSucceeded = "SmsInviteSucceeded";
            public const string ServiceResult = "ServiceResult";
            public const string SubscribeResult = "SubscribeResult";
            public const string OrderTone = "OrderTone";
            public const string PresenceChanged = "PresenceChanged";
        }

        /// <summary>
        /// Constants are grouped by the prefixes NN_, AN_ and AV_. Several are value-equal aliases:
        /// NN_Groups and NN_Buddy_Lists are both buddy-lists, NN_Group and NN_Buddy_List are both
        /// buddy-list, and the same holds for AN_MobileBuddy and AN_Mobile_Buddy,
        /// AN_ContactLocalName and AN_Local_Name, and AN_ScoreValue and AN_Value. Either name gives
        /// the same string, and keeping a pair in step takes editing both.
        /// </summary>
        public static class XmlItems
        {
            /// <summary>
            /// A complete XML document holding only an empty Root element that declares a default
            /// namespace. It loads as-is, for example with XmlDocument.LoadXml, and Root then lies
            /// in that namespace, so an XPath step with no namespace prefix does not select it.
            /// </summary>
            public const string TemptyContent = "<Root xmlns=\"http://tempuri.org/DateExchange.xsd\" />";

            /// <summary>
            /// Lowercase, hyphenated names. XmlXpath uses several of them as element steps:
            /// contact, event, extended, permission, blacklist and blocked.
            /// </summary>
            public const string NN_Action = "action";
            public const string NN_Activity = "activity";
            public const string NN_Application = "application";
            public const string NN_Args = "args";
            public const string NN_Basic = "basic";
            public const string NN_BlackList = "blacklist";
            public const string NN_Blocked = "blocked";
            public const string NN_Buddies = "buddies";
            public const string NN_Buddy_Lists = "buddy-lists";
            public const string NN_Buddy_List = "buddy-list";
            public const string NN_Buddy = "buddy";
            public const string NN_Client = "client";
            public const string NN_Caps = "caps";
            public const string NN_Config = "config";
            public const string NN_LocalConfig = "local-config";
            public const string NN_Contact = "contact";
            public const string NN_ContactList = "contactlist";
            public const string NN_Contact_List = "contact-list";
            public const string NN_Contacts = "contacts";
            public const string NN_Chat_Friend = "chat-friend";
            public const string NN_Chat_Friends = "chat-friends";
            public const string NN_Device = "device";
            public const string NN_Download_Times = "download-times";
            public const string NN_Global = "global";
            public const string NN_Groups = "buddy-lists";
            public const string NN_Group = "buddy-list";
            public const string NN_Extended = "extended";
            public const string NN_Event = "event";
            public const string NN_Events = "events";
            public const string NN_End_Time = "end-time";
            public const string NN_Error = "error";
            public const string NN_File = "file";
            public const string NN_Hints = "hints";
            public const string NN_History = "history";
            public const string NN_Http_Applications = "http-applications";
            public const string NN_Location = "location";
            public const string NN_Method_Id = "method-id";
            public const string NN_Message = "message";
            public const string NN_Mobile_Buddies = "mobile-buddies";
            public const string NN_Mobile_Buddy = "mobile-buddy";
            public const string NN_Mobile_Decive = "mobile-device";
            public const string NN_Mobile_Decive_Status = "mobile-device-status";
            public const string NN_Parameters = "parameters";
            public const string NN_Participants = "participants";
            public const string NN_Participant = "participant";
            public const string NN_Password = "password";
            public const string NN_Personal = "personal";
            public const string NN_Permission = "permission";
            public const string NN_Permissions = "permissions";
            public const string NN_Prelisten_Url = "prelisten-url";
            public const string NN_Presence = "presence";
            public const string NN_Price = "price";
            public const string NN_PreviewImage = "preview-image";
            public const string NN_OemTag = "oem-tag";
            public const string NN_Id = "id";
            public const string NN_Info = "info";
            public const string NN_IsComposing = "is-composing";
            public const string NN_Resource = "resource";
            public const string NN_Results = "results";
            public const string NN_Region = "region";
            public const string NN_Receivers = "receivers";
            public const string NN_Receiver = "receiver";
            public const string NN_Recent_Buddies = "recent-buddies";
            public const string NN_Query = "query";
            public const string NN_Schedule_Sms = "schedule-sms";
            public const string NN_Schedule_Sms_List = "schedule-sms-list";
            public const string NN_Score = "score";
            public const string NN_ShareContent = "share-content";
            public const string NN_Setup_Type = "setup-type";
            public const string NN_Servers = "servers";
            public const string NN_Service_No = "service-no";
            public const string NN_Services = "services";
            public const string NN_Service = "service";
            public const string NN_State = "state";
            public const string NN_Start_Time = "start-time";
            public const string NN_Singer = "singer";
            public const string NN_Source_Id = "source-id";
            public const string NN_Settings = "settings";
            public const string NN_Setting = "setting";
            public const string NN_Sp_Name = "sp-name";
            public const string NN_Subscription = "subscription";
            public const string NN_Target = "target";
            public const string NN_Time_Type = "time-type";
            public const string NN_Target_Type = "target-type";
            public const string NN_TemporaryGroup = "temporary-group";
            public const string NN_Tone = "tone";
            public const string NN_Tones = "tones";
            public const string NN_Tone_Name = "tone-name";
            public const string NN_Tone_Valid_Day = "tone-valid-day";
            public const string NN_Tone_Info = "tone-info";
            public const string NN_Tone_Code = "tone-code";
            public const string NN_Tone_Valid = "tone-valid";
            public const string NN_Transmit = "transmit";
            public const string NN_Destination = "destination";
            public const string NN_Update_Time = "update-time";
            public const string NN_UpgradeSession = "upgrade-session";
            public const string NN_Users = "users";
            public const string NN_User = "user";
            public const string NN_UserInfo = "user-info";
            public const string NN_UserSetInfo = "usersetinfo";
            public const string NN_VoiceChat = "voice-chat";
            public const string NN_Verify = "verify";
            public const string NN_Verify_Contact = "verify-contact";

            /// <summary>
            /// XmlXpath uses some of these after @ as attributes, such as type, and AN_Uri's value
            /// uri is the attribute in Contact_Uri_Front and Permission_Uri.
            /// </summary>
            public const string AN_Aggregate = "aggregate";
            public const string AN_Address = "address";
            public const string AN_Added_Time = "added-time";
            public const string AN_Attributes = "attributes";
            public const string AN_Accept_Instant_Message = "accept-instant-message";
            public const string AN_Action = "action";
            public const string AN_All = "all";
            public const string AN_Buddy = "buddy";
            public const string AN_Buddy_Lists = "buddy-lists";
            public const string AN_Birth_Date = "birth-date";
            public const string AN_Birthday = "birthday";
            public const string AN_Birthday_Valid = "birthday-valid";
            public const string AN_Blood_Type = "blood-type";
            public const string AN_BeginDate = "begin-date";
            public const string AN_ClientVersion = "client-version";
            public const string AN_ContactLocalName = "local-name";
            public const string AN_ContactsCount = "contacts-count";
            public const string AN_City = "city";
            public const string AN_Company = "company";
            public const string AN_Company_Website = "company-website";
            public const string AN_Description = "description";
            public const string AN_Desc = "desc";
            public const string AN_Distance = "distance";
            public const string AN_Download = "download";
            public const string AN_Device_Id = "device-id";
            public const string AN_Device_Caps = "device-caps";
            public const string AN_Device_Type = "device-type";
            public const string AN_DateTime = "datetime";
            public const string AN_Email = "email";
            public const string AN_Extended_Attributes = "extended-attributes";
            public const string AN_Extended = "extended";
            public const string AN_Expose_Mobile_No = "expose-mobile-no";
            public const string AN_Expose_Name = "expose-name";
            public const string AN_Expose_Basic_Presence = "expose-basic-presence";
            public const string AN_Encrypted_Value = "encrypted-value";
            public const string AN_End_Time = "end-time";
            public const string AN_Gender = "gender";
            public const string AN_Groups = "groups";
            public const string AN_Horoscope = "horoscope";
            public const string AN_Hobby = "hobby";
            public const string AN_Home_Phone = "home-phone";
            public const string AN_Id = "id";
            public const string AN_Invite = "invite";
            public const string AN_Impresa = "impresa";
            public const string AN_Ivr_Enabled = "ivr-enabled";
            public const string AN_InnerIp = "inner-ip";
            public const string AN_Job_Title = "job-title";
            public const string AN_Local_Name = "local-name";
            public const string AN_Lunar_Animal = "lunar-animal";
            public const string AN_Match_Enabled = "match-enabled";
            public const string AN_MobileBuddy = "mobile-buddy";
            public const string AN_Mobile_Buddy = "mobile-buddy";
            public const string AN_MoodPhrase = "moodphrase";
            public const string AN_Mobile_No = "mobile-no";
            public const string AN_Mobile_No_UserSet = "mobile-no-userset";
            public const string AN_Mobile_Device_Attrs = "mobile-device-attrs";
            public const string AN_Method = "method";
            public const string AN_Modes = "modes";
            public const string AN_Token = "token";
            public const string AN_MaxSize = "max-size";
            public const string AN_Name = "name";
            public const string AN_Nickname = "nickname";
            public const string AN_Nation = "nation";
            public const string AN_NextStartPosition = "next-start-position";
            public const string AN_Next_Uri = "next-uri";
            public const string AN_Other_Email = "other-email";
            public const string AN_Other_Phone = "other-phone";
            public const string AN_OuterIp = "outer-ip";
            public const string AN_Online_Notify = "online-notify";
            public const string AN_Occupation = "occupation";
            public const string AN_Old_Value = "old-value";
            public const string AN_Object = "object";
            public const string AN_Objects = "objects";
            public const string AN_Page_No = "page-no";
            public const string AN_Page_Size = "page-size";
            public const string AN_Personal_Email = "personal-email";
            public const string AN_Primary_Email = "primary-email";
            public const string AN_Province = "province";
            public const string AN_Portrait_Crc = "portrait-crc";
            public const string AN_Provisioning = "provisioning";
            public const string AN_Port = "port";
            public const string AN_Profile = "profile";
            public const string AN_Prev_Uri = "prev-uri";
            public const string AN_Relation_Status = "relation-status";
            public const string AN_Result = "result";
            public const string AN_RecordLog = "record-log";
            public const string AN_Reason = "reason";
            /// <summary>
            /// AN_ScoreLevel is level while AN_Score_Level is score-level. The names differ only by
            /// an underscore, but the strings are different.
            /// </summary>
            public const string AN_ScoreValue = "value";
            public const string AN_ScoreLevel = "level";
            public const string AN_Score_Level = "score-level";
            public const string AN_Score_LevelScore = "level-score";
            public const string AN_Score_SaveDate = "score-save-date";
            public const string AN_Send_Time = "send-time";
            public const string AN_Sms_Count = "sms-count";
            public const string AN_Status = "status";
            public const string AN_Status_code = "status-code";
            public const string AN_Size = "size";
            public const string AN_Sip_Uri = "sip-uri";
            public const string AN_Sid = "sid";
            public const string AN_SessionID = "session-id";
            public const string AN_Start_Time = "start-time";
            public const string AN_Time = "time";
            public const string AN_Type = "type";
            public const string AN_Types = "types";
            public const string AN_Tel_Uri = "tel-uri";
            public const string AN_Upload = "upload";
            public const string AN_Uri = "uri";
            public const string AN_Url = "url";
            public const string AN_User = "user";
            public const string AN_User_Status = "user-status";
            public const string AN_Version = "version";
            public const string AN_Value = "value";
            public const string AN_Values = "values";
            public const string AN_Work_Email = "work-email";
            public const string AN_Work_Phone = "work-phone";

            /// <summary>
            /// AV_All equals AN_All, and AV_Score_Level equals AN_Score_Level. AV_Sms,
            /// AV_Listening, AV_Location, AV_Mobile_Device_Status and AV_Ring_Back_Tone are the
            /// type words written into XmlXpath's Extened_Type_ strings.
            /// </summary>
            public const string AV_All = "all";
            public const string AV_Score_Level = "score-level";
            public const string AV_Deregistered = "deregistered";
            public const string AV_Listening = "listening";
            public const string AV_Location = "location";
            public const string AV_Mobile_Device_Status = "mobile-device-status";
            public const string AV_Sms = "sms";
            public const string AV_Ring_Back_Tone = "ring-back-tone";
            public const string AV_Unsubscribed = "unsubscribed";
            /// <summary>
            /// One semicolon-separated string, not a single name. Splitting it on ';' yields eight
            /// items in order: brand, type-mode, os-version, screen-size, sms, mms, gprs and
            /// client-area.
            /// </summary>
            public const string AV_Mobile_Device_All_Replace = "brand;type-mode;os-version;screen-size;sms;mms;gprs;client-area";
        }

        public static class XmlXpath
        {
            public const string BlackList_Blocked = "blacklist/blocked";

            public const string Contact_Uri_Front = "//contact[@uri='";
            public const string Contact_Uri_Back = "']";

            /// <summary>
            /// Passed to SelectNodes, each returns all matching event elements in document order;
            /// passed to SelectSingleNode, it returns only the first.
            /// </summary>
            public const string Event_Type_AddBuddy = "//event[@type='AddBuddy']";
            public const string Event_Type_UpdateBuddy = "//event[@type='UpdateBuddy']";
            public const string Event_Type_DeleteBuddy = "//event[@type='DeleteBuddy']";
            public const string Event_Type_AddMobileBuddy = "//event[@type='AddMobileBuddy']";
            public const string Event_Type_UpdateMobileBuddy = "//event[@type='UpdateMobileBuddy']";
            public const string Event_Type_DeleteMobileBuddy = "//event[@type='DeleteMobileBuddy']";
            public const string Event_Type_DeleteChatFriend = "//event[@type='DeleteChatFriend']";
            public const string Event_Type_AddToBlacklist = "//event[@type='AddToBlacklist']";
            public const string Event_Type_RemoveFromBlacklist = "//event[@type='RemoveFromBlacklist']";
            public const string Event_Type_AddBuddyApplication = "//event[@type='AddBuddyApplication']";
            public const string Event_Type_SmsInviteSucceeded = "//event[@type='SmsInviteSucceeded']";
            public const string Event_Type_PresenceChanged = "//event[@type='PresenceChanged']";
            public const string Event_Type_ServiceResult = "//event[@type='ServiceResult']";
            public const string Event_Type_SubscribeResult = "//event[@type='SubscribeResult']";
            public const string Event_Type_GlobalPermissionChanged = "//event[@type='GlobalPermissionChanged']";
            public const string Event_Type_BuddyPermissionChanged = "//event[@type='BuddyPermissionChanged']";

            /// <summary>
            /// The type words are literals matching XmlItems AV_ values rather than being built
            /// from them, so both must change together.
            /// </summary>
            public const string Extened_Type_Sms = "//extended[@type='sms']";
            public const string Extened_Type_Listening = "//extended[@type='listening']";
            public const string Extened_Type_Location = "//extended[@type='location']";
            public const string Extened_Type_Mobile_Device_Status = "//extended[@type='mobile-device-status']";
            public const string Extened_Type_Ring_Back_Tone = "//extended[@type='ring-back-tone']";

            public const string Permission_Uri = "//permission[@uri='{0}']";
        }
        #endregion
    }
}
