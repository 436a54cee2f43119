/*
 * Holds one user's settings and turns them into three XML forms: a server form (a config element
 * plus a GZip-compressed custom-config), a local form that adds display flags, skin and local-only
 * sections, and a window-level form. Some values are plain fields, some are sub-setting objects
 * created on first access, and CfgVersion, CustomerCfgVersion and LongSmsSetting are kept in the
 * PropertyDictionary base. CommitProposedProperties sends the server form as a SIP
 * SetPersonalConfig request when pending changes exist and the user is logged on or logging out.
 * The response is fed back through Configuration.LoadUserSetting and then saved locally.
 */
using System;
using System.Text;
using System.Xml;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Client.Base;
using Imps.Base.Sipc;

namespace Imps.Client.Core
{
    /// <summary>
    /// 保存关于用户的设置
    /// </summary>
    public class UserSetting : PropertyDictionary
    {
        /// <summary>
        /// Prefix of the auto-reply element names: slot 3 is written and read as the element
        /// string3.
        /// </summary>
        const string strPrfix = "string";
        private User _owner;
        private MoodPhraseCollection _moodPhrases;
        private CustomPresenceCollection _customPresences;
        private MainWindowSetting _mainWindowSetting;
        private NotifyWinodwSetting _tipWinodwSetting;
        private SensorSetting _sensorSetting;
        private ConversationSetting _conversationSetting;
        private SoundSetting _soundSetting;
        private string[] _autoReplies;
        private MmsSetting _mmsSetting;
        private SkinSetting _skinSetting;
        private bool _hiddenTab;
        private bool _hiddenBanner;
        private bool _hiddenMsgType;
        private string _colorSetting;
        private bool _saveMyInfo;
        #region Constructor
        public UserSetting(User owner)
        {
            _owner = owner;
            _mainWindowSetting = new MainWindowSetting();
            // Auto replies always use five fixed slots, indexed 0 to 4; empty slots stay null.
            _autoReplies = new string[5];
            _skinSetting = new SkinSetting();
        }

        #endregion

        #region Property
        public bool SaveMyInfo
        {
            get { return _saveMyInfo; }
            set { _saveMyInfo = value; }
        }
        public SkinSetting SkinSetting
        {
            get { return _skinSetting; }
            set { _skinSetting = value; }
        }
        public MainWindowSetting MainWindowSetting
        {
            get { return _mainWindowSetting; }
        }
        public NotifyWinodwSetting NotifyWinodwSetting
        {
            get
            {
                if (_tipWinodwSetting == null)
                {
                    _tipWinodwSetting = new NotifyWinodwSetting();
                }
                return _tipWinodwSetting;
            }
        }
        public SensorSetting SensorSetting
        {
            get
            {
                if (_sensorSetting == null)
                {
                    _sensorSetting = new SensorSetting();
                }
                return _sensorSetting;
            }
        }
        /// <summary>
        /// Created with the owner, unlike the other lazily created settings; the ToString methods
        /// reach it through this property, so the property call creates it before LocalToString
        /// reads the field directly.
        /// </summary>
        public ConversationSetting ConversationSetting
        {

            get
            {
                if (_conversationSetting == null)
                {
                    _conversationSetting = new ConversationSetting(_owner);
                }
                return _conversationSetting;
            }
        }

        public SoundSetting SoundSetting
        {
            get
            {
                if (_soundSetting == null)
                {
                    _soundSetting = new SoundSetting();
                }
                return _soundSetting;
            }
        }

        [ConfigCategory(ConfigCategory.User)]
        public MoodPhraseCollection MoodPhrases
        {
            get
            {
                if (_moodPhrases == null)
                {
                    _moodPhrases = new MoodPhraseCollection(5);
                }
                return _moodPhrases;
            }
        }
        [ConfigCategory(ConfigCategory.User)]
        public string[] AutoReplies
        {
            get { return _autoReplies; }
            // Rejects arrays longer than five; shorter arrays are accepted as they are.
            set
            {
                if (value.Length > 5)
                {
                    throw new Exception("The length of the array should 5!");
                }
                _autoReplies = value;
            }
        }
        public MmsSetting MmsSetting
        {
            get
            {
                if (_mmsSetting == null)
                {
                    _mmsSetting = new MmsSetting();
                }
                return _mmsSetting;
            }
        }

        public NetworkSetting NetworkSetting
        {
            get { return NetworkSetting.Instance; }
        }
        [ConfigCategory(ConfigCategory.User)]
        public bool JoinExprienceInprovement { get { return false; } }
        [ConfigCategory(ConfigCategory.User)]
        public int CfgVersion
        {
            // Stored in the base dictionary with a default of 0, so after ClearImpsUserCfg removes
            // the key the getter returns 0 again.
            get { return InnerGetPropertyValue("CfgVersion", 0); }
            internal set { InnerSetPropertyValue("CfgVersion", value); }
        }
        [ConfigCategory(ConfigCategory.User)]
        public int CustomerCfgVersion
        {
            // The dictionary key is spelled CustomCfgVerion; ClearImpsUserCfg removes that same
            // spelling, so the two must be kept in step.
            get { return InnerGetPropertyValue("CustomCfgVerion", 0); }
            internal set { InnerSetPropertyValue("CustomCfgVerion", value); }
        }
        [ConfigCategory(ConfigCategory.User)]
        public CustomPresenceCollection CustomPresences
        {
            get
            {
                if (_customPresences == null)
                {
                    _customPresences = new CustomPresenceCollection();
                }
                return _customPresences;
            }
        }

        /// <summary>
        /// 长短信息设置
        /// </summary>
        [ConfigCategory(ConfigCategory.User)]
        public LongSMSSetting LongSmsSetting
        {
            // Reads as Disable until a value has been stored.
            get { return InnerGetPropertyValue("LongSMSSetting", LongSMSSetting.Disable); }
            set { InnerSetPropertyValue("LongSMSSetting", value); }
        }

        #endregion

        #region Render  LastConfigSettingElement
        public bool HiddenTab
        {
            get { return this._hiddenTab; }
            set { this._hiddenTab = value; }
        }
        public bool HiddenBanner
        {
            get { return this._hiddenBanner; }
            set { this._hiddenBanner = value; }
        }
        public bool HiddenMsgType
        {
            get { return this._hiddenMsgType; }
            set { this._hiddenMsgType = value; }
        }
        public string ColorSetting
        {
            get { return this._colorSetting; }
            set { this._colorSetting = value; }
        }
        #endregion
        #region Function
        /// <summary>
        /// load auto replies from xmlnode
        /// </summary>
        /// <param name="xmlNode"></param>
        public void InitAutoReplies(XmlNode xmlNode)
        {
            // Only names exactly one character longer than the prefix are considered: string3 has
            // length 7, and Substring(6) gives "3", which parses to slot 3; string12 is skipped.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name.Length == (strPrfix.Length + 1))
                {
                    int nIndex = -1;
                    int.TryParse(node.Name.Substring(strPrfix.Length), out nIndex);
                    if (nIndex > -1 && nIndex < 5)
                    {
                        _autoReplies[nIndex] = node.InnerText;
                    }
                }
            }
        }
        /// <summary>
        /// Enum.Parse throws on text that is not a member name or number, and then the setting
        /// falls back to Disable.
        /// </summary>
        public void InitLongSmsSetting(XmlNode xmlNode)
        {           
            try
            {
                string sValue = xmlNode.InnerText;
                LongSmsSetting = (LongSMSSetting)Enum.Parse(typeof(LongSMSSetting), sValue);
            }
            catch
            {
                LongSmsSetting = LongSMSSetting.Disable;
            }
        }
        #endregion Function
       
        #region internal function
        /// <summary>
        /// Going through the lazy properties means Clear also creates any sub-setting object that
        /// did not yet exist; the skin is reset to the name default, and the reply slots to a fresh
        /// array of five.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            this._hiddenBanner = false;
            this._hiddenMsgType = false;
            this._hiddenTab = false;
            this.ColorSetting = string.Empty;
            SensorSetting.Clear();
            NotifyWinodwSetting.Clear();
            MoodPhrases.Clear();
            SkinSetting.CurrentSkinName = new ProposedData<string>("default");
            _autoReplies = new string[5];
            CustomPresences.Clear();
        }

        public void ClearWndUserCfg()
        {
            ConversationSetting.ClearWndCfg();
            MainWindowSetting.ClearWndCfg();
        }
        /// <summary>
        /// Removing both version keys makes CfgVersion and CustomerCfgVersion read 0 until a later
        /// load sets them.
        /// </summary>
        public void ClearImpsUserCfg()
        {
            TryRemove("CustomCfgVerion");
            TryRemove("CfgVersion");
            ConversationSetting.ClearUserCfg();
            MainWindowSetting.ClearUserCfg();
            MoodPhrases.Clear();
            _autoReplies = new string[5];
            CustomPresences.Clear();
            SensorSetting.Clear();
            NotifyWinodwSetting.Clear();
        }
        /// <summary>
        /// The no-argument form is the local form, which keeps the real save-message flag.
        /// </summary>
        public override string ToString()
        {
            return ToString(true);
        }
        /// <summary>
        /// 将配置信息保存为XML字符串，存储到imps服务器上
        /// </summary>
        /// <param name="useForLocal"></param>
        /// <returns></returns>
        public string ToString(bool useForLocal)
        {
            // With useForLocal false, save-message is always written as 0;
            // SetPersonalInfo_FinalResponseReceived puts the local value back before reloading the
            // server's reply.
            StringBuilder cusCfgSb = new StringBuilder();
            cusCfgSb.AppendFormat("<config version=\"{0}\" save-message=\"{1}\" experience=\"{2}\" save-mms=\"{3}\" />",
                CfgVersion,
                useForLocal ? Boolean2Int(ConversationSetting.SaveMessages) : 0,
                Boolean2Int(JoinExprienceInprovement),
                Boolean2Int(MmsSetting.SaveMMS));
            // The compressed text below becomes the element's text content, which LoadUserSetting
            // decompresses back into child elements.
            cusCfgSb.AppendFormat("<custom-config version=\"{0}\" type=\"{1}\">", CustomerCfgVersion, "PC");
            string temp = GetCompressedCfgString();
            cusCfgSb.Append(temp);
            cusCfgSb.Append("</custom-config>");
            if (Encoding.ASCII.GetBytes(temp).Length > 4096)
            {
                _owner.Configuration.SaveUserCfg();
                return string.Empty;
            }
            return cusCfgSb.ToString();
        }

        
        /// <summary>
        /// The server form comes first, then each display flag as its own element, for example
        /// &lt;HiddenTab&gt;False&lt;/HiddenTab&gt;, then the skin, then a local-config wrapper
        /// holding the conversation and main-window local values.
        /// </summary>
        internal string LocalToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToString());
            sb.Append(string.Format("<{0}>{1}</{0}>", "HiddenBanner", HiddenBanner.ToString()));
            sb.Append(string.Format("<{0}>{1}</{0}>", "HiddenMsgType", HiddenMsgType.ToString()));
            sb.Append(string.Format("<{0}>{1}</{0}>", "HiddenTab", HiddenTab.ToString()));
            sb.Append(string.Format("<{0}>{1}</{0}>", "ColorSetting", ColorSetting));
            sb.Append(this.SkinSetting.ToLocalUserCfg());
            // _conversationSetting is non-null here because the ToString call above reads it
            // through the ConversationSetting property, which creates it.
            sb.Append(string.Format("<{0}>{1}</{0}>", "local-config", _conversationSetting.ToLocalUserCfg()
                + _mainWindowSetting.ToLocalUserCfg()));
            return sb.ToString();
        }
        /// <summary>
        /// The sections are concatenated first and the whole string is compressed once at the end.
        /// </summary>
        private string GetCompressedCfgString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ConversationSetting.ToString());
            sb.Append(MoodPhrases.ToString());
            GetAutoReplies(sb);
            sb.Append(string.Format("<{0}>{1}</{0}>", "LongSMSSetting", LongSmsSetting.ToString()));
            sb.Append(CustomPresences.ToString());
            sb.Append(this.MainWindowSetting.ToString());
            sb.Append(this.SensorSetting.ToString());
            sb.Append(SoundSetting.ToString());
            sb.Append(NotifyWinodwSetting.ToString());
            return GZipHelper.CompressString(sb.ToString());
        }
        /// <summary>
        /// 将配置信息保存为Wnd XML字符串，存放到本地文件
        /// </summary>
        /// <returns></returns>
        public string ToWndUserXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ConversationSetting.ToWndXml());
            sb.Append(MainWindowSetting.ToWndXml());
            sb.Append(NetworkSetting.ToWndXml());
            sb.Append(SoundSetting.ToWndXml());
            return sb.ToString();
        }
        /// <summary>
        /// Only non-empty slots are written, so the slot numbers in the element names can have
        /// gaps, and empty slots come back as null.
        /// </summary>
        private void GetAutoReplies(StringBuilder sb)
        {
            sb.Append("<AutoReplies>");
            for (int i = 0; i < _autoReplies.Length; i++)
            {
                if (_autoReplies[i] != null && _autoReplies[i].Length > 0)
                {//<string3><![CDATA[12345]]></string3>
                    sb.Append(string.Format("<{0}{1}><![CDATA[{2}]]></{0}{1}>", strPrfix, i.ToString(), _autoReplies[i]));
                }
            }
            sb.Append("</AutoReplies>");
        }
        //将xml的传送值存储为本地用户值     
        /// <summary>
        /// 将bool型转为Int
        /// </summary>
        /// <param name="bValue"></param>
        /// <returns></returns>
        public static int Boolean2Int(bool bValue)
        {
            if (bValue) return 1;
            return 0;
        }
        /// <summary>
        /// 将xml传送的数字转换为布尔类型用于本地存储
        /// </summary>
        /// <param name="iValue"></param>
        /// <returns></returns>
        public static bool Int2Boolean(int iValue)
        {
            bool result = false;
            switch (iValue)
            {
                case 0://0-false 默认屏蔽通知消息
                    result = false;
                    break;
                case 1://1-true 显示通知消息
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }
        /// <summary>
        /// 将xml传送的字符串转换为布尔类型用于本地存储
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static bool String2Boolean(string sValue)
        {
            try
            {
                return Int2Boolean(int.Parse(sValue));
            }
            catch
            {
                return false;
            }
        }

        internal override void CommitProposedProperties(AsyncBizOperation op)
        {

            // Nothing is sent and nothing is reset unless a pending change exists in this object
            // or in one of its tracked sub-settings.
            if (HasProposedProperty())
            {
                // Outside the logged-on and logging-out states, this returns early and keeps the
                // proposed values, so a later commit can still send them.
                if (_owner.Status != UserAccountStatus.Logon && _owner.Status != UserAccountStatus.Logouting)
                {
                    return;
                }
                string sValue = ToString(false);
                // ToString(false) can return an empty string; then no request is sent, but the
                // proposed values below are still reset.
                if (sValue.Length > 0)
                {
                    SipRequest rq = _owner.CreateSipRequest("S");
                    rq.Message.AddHeader(new SipcEventHeader("SetPersonalConfig"));
                    rq.Message.Body = string.Format("<{0}>{1}</{0}>", "args", sValue);
                    ErrorHelper.HandleSendRequestErrorAndTimeout(rq);
                    // The operation is attached as the request context before sending, so the
                    // response event can be tied back to the caller's operation.
                    rq.Context = op;
                    rq.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>
                        (SetPersonalInfo_FinalResponseReceived);
                    _owner.SendSipMessage(rq);
                }
                // Proposed values are reset as soon as the request is sent, without waiting for
                // the server's response.
                ResetAllProposedValue();
                RemoveAllProposedValue();
            }
        }

        /// <summary>
        /// Calling this also writes the window-level config to the local store through
        /// SaveWndUserCfg. It reports true if the base dictionary, any of four sub-settings, the
        /// custom presences or the mood phrases hold a change.
        /// </summary>
        public override bool HasProposedProperty()
        {
            _owner.Configuration.SaveWndUserCfg();
            return base.HasProposedProperty() ||
                MainWindowSetting.HasProposedProperty() ||
                ConversationSetting.HasProposedProperty() ||
                SensorSetting.HasProposedProperty() ||
                NotifyWinodwSetting.HasProposedProperty() ||
                CustomPresences.Modified || MoodPhrases.HasProposedValue;
        }

        private void RemoveAllProposedValue()
        {
            MoodPhrases.RemoveProposedValue();
        }
        /// <summary>
        /// Each tracked sub-setting resets its proposed values, and then the base dictionary resets
        /// its own.
        /// </summary>
        private void ResetAllProposedValue()
        {
            MainWindowSetting.ResetProposedProperties();
            ConversationSetting.ResetProposedProperties();
            SensorSetting.ResetProposedProperties();
            NotifyWinodwSetting.ResetProposedProperties();
            InnerResetProposedProperties();
        }
        /// <summary>
        /// Handles the final response to SetPersonalConfig: on success it reapplies the returned
        /// config and saves it locally; on failure it passes the response to ErrorHelper.
        /// </summary>
        internal void SetPersonalInfo_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            if (e.Response.IsOK)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    string body = e.Response.Message.Body;
                    xmlDoc.LoadXml(body);
                    XmlNode results = xmlDoc.SelectSingleNode("results");
                    XmlNode configNode = results.SelectSingleNode("config");
                    // The request carried save-message as 0, so the local flag is written into the
                    // returned config before it is loaded; otherwise loading would switch message
                    // saving off.
                    configNode.Attributes["save-message"].Value = Boolean2Int(
                        ConversationSetting.SaveMessages).ToString();

                    // The results node holds the config and custom-config elements, which
                    // LoadUserSetting parses just like the local file, and the result is then
                    // written back to the local store.
                    _owner.Configuration.LoadUserSetting(results);
                    _owner.Configuration.SaveUserCfg();

                }
                catch
                { }
            }
            else
            {
                ErrorHelper.HandleReceivedErrorResponse(e.Response);
            }
        }
        #endregion internal function
    }

}
