/*
 * Holds the client's sound, notification-window, service-number and conversation settings and
 * turns them to and from XML. SoundSetting, NotifyWinodwSetting and ConversationSetting keep most
 * values in their PropertyDictionary base under string keys, reading them through
 * InnerGetPropertyValue with a default and writing them through InnerSetPropertyValue.
 * ConversationSetting also keeps window geometry and local paths in plain fields. Each class reads
 * XML child nodes in a Load method and writes a matching hand-built string in a To method: LoadXml
 * with ToString, LoadWndXml with ToWndXml, and LoadLocalUserCfg with ToLocalUserCfg. The same
 * element names must appear on both sides. SvcNoSetting holds no values of its own and reads
 * numbers from a SystemSetting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Imps.Client.Resource;
using System.Drawing;
using System.IO;
using System.Xml;

namespace Imps.Client.Core
{
    /// <summary>
    /// Sound switches and wave-file paths, stored in the dictionary. They round-trip through
    /// ToWndXml and LoadWndXml under the SoundSetting root element.
    /// </summary>
    public class SoundSetting : PropertyDictionary, IUserConfig
    {
        /// <summary>
        /// Bare file names; they are joined to the Sounds folder under the startup path to form the
        /// default wave paths below.
        /// </summary>
        private const string _defaultOnlineWaveFileName = @"online.wav";
        private const string _defaultSysWaveFileName = @"sys.wav";
        private const string _defaultNewMsgFileName = @"newmessage.wav";
        private const string _defaultLudgeFileName = @"ludge.wav";

        private const string _initSoundsDir = @"Sounds";

        internal SoundSetting()
        {
        }

        /// <summary>
        /// Built once when the type is initialised, so each default path is fixed for the process.
        /// ToWndXml compares against these exact strings.
        /// </summary>
        private static string _onlineWavePath = Path.Combine(Path.Combine(ImpsPathInfo.StartupPath, _initSoundsDir), _defaultOnlineWaveFileName);
        private static string _sysWavePath = Path.Combine(Path.Combine(ImpsPathInfo.StartupPath, _initSoundsDir), _defaultSysWaveFileName);
        private static string _newMsgWavePath = Path.Combine(Path.Combine(ImpsPathInfo.StartupPath, _initSoundsDir), _defaultNewMsgFileName);
        private static string _ludgeWavePath = Path.Combine(Path.Combine(ImpsPathInfo.StartupPath, _initSoundsDir), _defaultLudgeFileName);

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<bool> SoundEnabled
        {
            // The ProposedData passed here is the default for the key. All five switches default
            // to true.
            get { return InnerGetPropertyValue("SoundEnabled", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("SoundEnabled", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<bool> OnlineEnabled
        {
            get { return InnerGetPropertyValue("OnlineEnabled", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("OnlineEnabled", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<bool> MsgEnabled
        {
            get { return InnerGetPropertyValue("MsgEnabled", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("MsgEnabled", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<bool> SysEnabled
        {
            get { return InnerGetPropertyValue("SysEnabled", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("SysEnabled", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<bool> NudgeEnabled
        {
            // The dictionary key is "LudgeEnabled", not the property name. LoadWndXml and ToWndXml
            // use the same key, so all three must change together.
            get { return InnerGetPropertyValue("LudgeEnabled", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("LudgeEnabled", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<string> OnlineNotify
        {
            // File.Exists runs on every read that falls back to the default. If online.wav is
            // missing, the default is an empty string rather than the path.
            get { return InnerGetPropertyValue("SoundOnlineNotify", new ProposedData<string>(File.Exists(_onlineWavePath) ? _onlineWavePath : string.Empty)); }
            internal set { InnerSetPropertyValue("SoundOnlineNotify", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<string> MsgNotify
        {
            get { return InnerGetPropertyValue("SoundMsgNotify", new ProposedData<string>(File.Exists(_newMsgWavePath) ? _newMsgWavePath : string.Empty)); }
            internal set { InnerSetPropertyValue("SoundMsgNotify", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<string> SysNotify
        {
            get { return InnerGetPropertyValue("SoundSysNotify", new ProposedData<string>(File.Exists(_sysWavePath) ? _sysWavePath : string.Empty)); }
            internal set { InnerSetPropertyValue("SoundSysNotify", value); }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public ProposedData<string> NudgeNotify
        {
            get { return InnerGetPropertyValue("SoundLudgeNotify", new ProposedData<string>(File.Exists(_ludgeWavePath) ? _ludgeWavePath : string.Empty)); }
            internal set { InnerSetPropertyValue("SoundLudgeNotify", value); }
        }

        public void LoadXml(XmlNode xmlNode)
        {

        }

        /// <summary>
        /// Reads the element that ToWndXml writes. Each child is stored under its own element name,
        /// so element names must equal the dictionary keys used by the properties.
        /// </summary>
        public void LoadWndXml(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                // Only these five names are parsed as bool. Every other child, including any
                // unknown element, is stored as a string value.
                if (node.Name == "SoundEnabled" || node.Name == "OnlineEnabled" || node.Name == "MsgEnabled" || node.Name == "SysEnabled" || node.Name == "LudgeEnabled")
                {
                    bool v = false;
                    // bool.TryParse sets v to false on failure, so "yes" or an empty element turns
                    // the switch off, while "True" or "false" parse normally.
                    bool.TryParse(node.InnerText, out v);
                    InnerSetPropertyValue(node.Name, new ProposedData<bool>(v));
                }
                else
                {
                    // Sound paths are written in CDATA and come back as InnerText.
                    InnerSetPropertyValue(node.Name, new ProposedData<string>(node.InnerText));
                }
            }
        }

        /// <summary>
        /// SoundSetting writes nothing through ToString. Its values are persisted only through
        /// ToWndXml.
        /// </summary>
        public override string ToString()
        {
            return String.Empty;
        }

        /// <summary>
        /// Builds the window-config XML. The switches are always written, but each path is written
        /// only when it differs from its default path.
        /// </summary>
        public string ToWndXml()
        {
            string rtn = "<SoundSetting>";
            rtn += String.Format("<SoundEnabled>{0}</SoundEnabled>", SoundEnabled.ToString());
            rtn += String.Format("<OnlineEnabled>{0}</OnlineEnabled>", OnlineEnabled.ToString());
            rtn += String.Format("<MsgEnabled>{0}</MsgEnabled>", MsgEnabled.ToString());
            rtn += String.Format("<SysEnabled>{0}</SysEnabled>", SysEnabled.ToString());
            rtn += String.Format("<LudgeEnabled>{0}</LudgeEnabled>", NudgeEnabled.ToString());

            // Example: if the user kept the default online.wav and the file exists, no
            // SoundOnlineNotify element is written, and the getter returns the default on the next
            // load. If the file is missing, the value is an empty string, which differs from the
            // path, so an empty CDATA element is written and LoadWndXml later stores that empty
            // string.
            if (!Equals(OnlineNotify.Value, _onlineWavePath))
            {
                rtn += string.Format(@"<SoundOnlineNotify><![CDATA[{0}]]></SoundOnlineNotify>", OnlineNotify);
            }

            if (!Equals(MsgNotify.Value, _newMsgWavePath))
            {
                rtn += string.Format(@"<SoundMsgNotify><![CDATA[{0}]]></SoundMsgNotify>", MsgNotify);
            }

            if (!Equals(SysNotify.Value, _sysWavePath))
            {
                rtn += string.Format(@"<SoundSysNotify><![CDATA[{0}]]></SoundSysNotify>", SysNotify);
            }

            if (!Equals(NudgeNotify.Value, _ludgeWavePath))
            {
                rtn += string.Format(@"<SoundLudgeNotify><![CDATA[{0}]]></SoundLudgeNotify>", NudgeNotify);
            }
            rtn += "</SoundSetting>";
            return rtn;
        }

        public void ResetProposedProperties()
        {
            base.InnerResetProposedProperties();
        }

        #region IUserConfig 成员

        public string RootNode
        {
            get { return @"SoundSetting"; }
        }

        public void LoadLocalUserCfg(XmlNode node)
        {
            
        }

        public string ToLocalUserCfg()
        {
            return string.Empty;
        }


        public void ClearUserCfg()
        {
        }

        public void ClearLocalUserCfg()
        {
        }

        public void ClearWndCfg()
        {
        }

        #endregion
    }
    /// <summary>
    /// Read-only view of service numbers held in a SystemSetting. It has no storage of its own, so
    /// every read goes to _systemSetting.
    /// </summary>
    public class SvcNoSetting
    {
        private SystemSetting _systemSetting;

        internal SvcNoSetting(SystemSetting systemSetting)
        {
            _systemSetting = systemSetting;
        }

        [ConfigCategory(ConfigCategory.System)]
        public long SvcNoSms { get { return _systemSetting.GetPropertyValue<long>("sms"); } }

        [ConfigCategory(ConfigCategory.System)]
        public long SvcNoMms { get { return _systemSetting.GetPropertyValue<long>("mms"); } }

        [ConfigCategory(ConfigCategory.System)]
        public long SvcNoCrbt { get { return _systemSetting.GetPropertyValue<long>("rbt"); } }

        [ConfigCategory(ConfigCategory.System)]
        public long SvcNoIVR { get { return _systemSetting.GetPropertyValue<long>("ivr"); } }

        /// <summary>
        /// Supplies 10086 as the value when the "help-desk" key is not present.
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public long SvcNoHelpDesk { get { return _systemSetting.GetPropertyValue<long>("help-desk", 10086); } }

        /// <summary>
        /// The help-desk number is written under a call-center element, not under the help-desk key
        /// used for reading. The version attribute comes from SvcNoVerion on the SystemSetting.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb=new StringBuilder();
            sb.Append(string.Format("<service-no version=\"{0}\">", _systemSetting.SvcNoVerion));
            sb.Append(string.Format("<sms>{0}</sms>", SvcNoSms));
            sb.Append(string.Format("<mms>{0}</mms>", SvcNoMms));
            sb.Append(string.Format("<rbt>{0}</rbt>", SvcNoCrbt));
            sb.Append(string.Format("<ivr>{0}</ivr>", SvcNoIVR));
            sb.Append(string.Format("<call-center>{0}</call-center>", SvcNoHelpDesk));
            sb.Append("</service-no>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Notification-window options, stored in the dictionary. They round-trip through LoadXml and
    /// ToString under the TipWindowSetting root, which matches RootNode.
    /// </summary>
    public class NotifyWinodwSetting : PropertyDictionary, IUserConfig
    {
        internal NotifyWinodwSetting()
        { }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<int> OnlineNotify
        {
            // Unlike the other three options, OnlineNotify is an int and defaults to 0.
            get { return InnerGetPropertyValue("OnlineNotify", new ProposedData<int>(0)); }
            internal set { InnerSetPropertyValue("OnlineNotify", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> NoOnlineNotifyWhenBusy
        {
            get { return InnerGetPropertyValue("NoOnlineNotifyWhenBusy", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("NoOnlineNotifyWhenBusy", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> NewMessageNotify
        {
            get { return InnerGetPropertyValue("NewMessageNotify", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("NewMessageNotify", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> NoMessageNotifyWhenBusy
        {
            get { return InnerGetPropertyValue("NoMessageNotifyWhenBusy", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("NoMessageNotifyWhenBusy", value); }
        }

        /// <summary>
        /// OnlineNotify is parsed as an int and every other child as a bool. A new non-bool option
        /// needs its own case here, or it would be stored as a ProposedData&lt;bool&gt;.
        /// </summary>
        public void LoadXml(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "OnlineNotify":
                        int i = 0;
                        // A value that fails to parse becomes 0 because TryParse sets the out
                        // value to 0.
                        int.TryParse(node.InnerText, out i);
                        InnerSetPropertyValue(node.Name, (ProposedData<int>)i);
                        break;
                    default:
                        bool v = false;
                        bool.TryParse(node.InnerText, out v);
                        InnerSetPropertyValue(node.Name, (ProposedData<bool>)v);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the element that LoadXml reads. The tag names must equal the dictionary keys,
        /// because LoadXml stores each child under node.Name.
        /// </summary>
        public override string ToString()
        {
            string rtn = "<TipWindowSetting>";
            rtn += String.Format("<OnlineNotify>{0}</OnlineNotify>", OnlineNotify.ToString());
            rtn += String.Format("<NoOnlineNotifyWhenBusy>{0}</NoOnlineNotifyWhenBusy>", NoOnlineNotifyWhenBusy.ToString());
            rtn += String.Format("<NewMessageNotify>{0}</NewMessageNotify>", NewMessageNotify.ToString());
            rtn += String.Format("<NoMessageNotifyWhenBusy>{0}</NoMessageNotifyWhenBusy>", NoMessageNotifyWhenBusy.ToString());
            rtn += String.Format("</TipWindowSetting>");
            return rtn;
        }

        internal void ResetProposedProperties()
        {
            InnerResetProposedProperties();
        }

        #region IUserConfig 成员

        public string RootNode
        {
            get { return "TipWindowSetting"; }
        }

        public void LoadWndXml(XmlNode node)
        {
        }

        public void LoadLocalUserCfg(XmlNode node)
        {
        }

        public string ToWndXml()
        {
            return string.Empty;
        }

        public string ToLocalUserCfg()
        {
            return string.Empty;
        }


        public void ClearUserCfg()
        {
        }

        public void ClearLocalUserCfg()
        {
        }

        public void ClearWndCfg()
        {
        }

        #endregion
    }
    /// <summary>
    /// Conversation options in three stores. Message behaviour lives in the dictionary
    /// (LoadXml/ToString). Window position, font and share path live in fields
    /// (LoadWndXml/ToWndXml). The history folder, portrait info and print-screen type are also
    /// fields (LoadLocalUserCfg/ToLocalUserCfg).
    /// </summary>
    public class ConversationSetting : PropertyDictionary, IUserConfig, IMConversationSetting
    {
        /// <summary>
        /// Window geometry fields, written only by LoadWndXml and the property setters, not by the
        /// dictionary. They start at 0 until a window config is loaded.
        /// </summary>
        private int _lastX = 0;
        private int _lastY = 0;
        private int _lastWidth = 0;
        private int _lastHeight = 0;
        private int _LastInputAreaHeight = 0;
        private int _printScreenType = 0;
        private User _owner;

        private bool _ShowPortrait = true;

        private string _defaultMsgHistoryDir = string.Empty;
        private string _currentPortraitFileInfo = string.Empty;

        private string _DefaultShareContentSavePath = string.Empty;

        internal ConversationSetting(User owner)
        {
            this._owner = owner;
        }

        /// <summary>
        /// The ProposedData&lt;int&gt; read from the dictionary is converted to int, with 10 as the
        /// default.
        /// </summary>
        public int NewLineInterval { get { return (int)InnerGetPropertyValue("NewLineInterval", new ProposedData<int>(10)); } }

        public ProposedData<bool> ShowTimestampEveryMsg
        {
            get { return InnerGetPropertyValue("ShowTimestampEveryMsg", new ProposedData<bool>(true)); }
            internal set { InnerSetPropertyValue("ShowTimestampEveryMsg", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> ShowLatestMessages
        {
            get { return InnerGetPropertyValue("ShowLatestMessages", new ProposedData<bool>(false)); }
            internal set { InnerSetPropertyValue("ShowLatestMessages", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> AutoReplyEnabled
        {
            get { return InnerGetPropertyValue("AutoReplyEnabled", new ProposedData<bool>(false)); }
            internal set { InnerSetPropertyValue("AutoReplyEnabled", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> MessageToSMS
        {
            get { return InnerGetPropertyValue("MessageToSMS", new ProposedData<bool>(false)); }
            internal set { InnerSetPropertyValue("MessageToSMS", value); }
        }

        #region 会话设置--所有(本地所有)
        [ConfigCategory(ConfigCategory.User)]
        public bool SaveMessages
        {
            // Uses the generic overload with a plain bool. The default comes from the owner's
            // UserSetting.SaveMyInfo, so _owner must already have a Configuration when this is
            // read.
            get { return InnerGetPropertyValue<bool>("save-message", _owner.Configuration.UserSetting.SaveMyInfo); }
            set { InnerSetPropertyValue("save-message", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<bool> SendMessageByEnterKey
        {
            get { return InnerGetPropertyValue("EnterToSend", new ProposedData<bool>(true)); }
            set { InnerSetPropertyValue("EnterToSend", value); }
        }

        [ConfigCategory(ConfigCategory.User)]
        public ProposedData<int> AutoReplyIndex
        {
            get { return InnerGetPropertyValue("AutoReplyIndex", new ProposedData<int>(0)); }
            internal set
            {
                // Values outside 0 to 4 are replaced with 0: setting 5 or -1 stores 0. LoadXml
                // calls InnerSetPropertyValue directly, so a loaded value skips this check.
                if ((int)value < 0 || (int)value > 4)
                {
                    value = new ProposedData<int>(0);
                }
                InnerSetPropertyValue("AutoReplyIndex", value);
            }
        }

        /// <summary>
        /// Read-only, with the default "#808080" when the key has no value.
        /// </summary>
        public string MsgHistoryColor { get { return (string)InnerGetPropertyValue("MsgHistoryColor", "#808080"); } }
        #endregion

        #region 会话设置--所有(本地按帐户区分)
        public string DefaultMsgHistoryDir { get { return _defaultMsgHistoryDir; } set { _defaultMsgHistoryDir = value; } }
        public int PrintScreenType { get { return _printScreenType; } set { _printScreenType = value; } }

        /// <summary>
        /// An empty field yields "1," followed by the owner's Sid: for a Sid of 123 the result is
        /// "1,123". ToLocalUserCfg writes this property, so after a save and load the fallback
        /// value is stored in the field.
        /// </summary>
        public string CurrentPortraitFileInfo { get { if (_currentPortraitFileInfo.Length > 0)return _currentPortraitFileInfo; else return string.Format(@"{0},{1}", "1", _owner.Sid); } set { _currentPortraitFileInfo = value; } }
        #endregion

        #region 会话设置--窗口上次位置
        /// <summary>
        /// Default font. DefaultFont returns this same field, so after ParseFontString replaces
        /// _font, DefaultFont returns the loaded font too.
        /// </summary>
        private Font _font = new Font("宋体", 10.5F, FontStyle.Regular);
        [ConfigCategory(ConfigCategory.User)]
        public Font Font { get { return _font; } set { _font = value; } }

        private Color _color = Color.Black;
        public Color Color { get { return _color; } set { _color = value; } }

        public Font DefaultFont
        {
            get { return _font; }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        internal string StrFont
        {
            get
            {
                return string.Format(@"Color={0},Name={1},Size={2},Style={3}",
                    string.Format(@"{0}.{1}.{2}.{3}", Color.A, Color.R, Color.G, Color.B),
                                                       Font.FontFamily.Name, Font.Size, Font.Style.ToString());
            }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int LastX { get { return _lastX; } set { _lastX = value; } }
        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int LastY { get { return _lastY; } set { _lastY = value; } }
        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int LastWidth { get { return _lastWidth; } set { _lastWidth = value; } }
        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int LastHeight { get { return _lastHeight; } set { _lastHeight = value; } }
        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int LastInputAreaHeight { get { return _LastInputAreaHeight; } set { _LastInputAreaHeight = value; } }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public bool ShowPortrait { get { return _ShowPortrait; } set { _ShowPortrait = value; } }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public string DefaultShareContentSavePath
        {
            get
            {
                // An empty field means "use the ImpsPathInfo default", so callers never see an
                // empty path from the getter.
                if (string.IsNullOrEmpty(_DefaultShareContentSavePath))
                    return ImpsPathInfo.DefaultShareContentSavePath;
                else
                    return _DefaultShareContentSavePath;
            }
            set
            {
                // Compares with the value the getter returns, fallback included. Setting the
                // default path while the field is empty leaves the field empty.
                if (value != DefaultShareContentSavePath)
                    _DefaultShareContentSavePath = value;
            }
        }

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int WindowState
        { get { return _WindowState; } set { _WindowState = value; } }
        private int _WindowState = 1;
        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public int GroupWindowState
        { get { return _GroupWindowState; } set { _GroupWindowState = value; } }
        private int _GroupWindowState = 1;

        [ConfigCategory(ConfigCategory.LocalWindowsAccount)]
        public bool ShowPersonalGroupDetail
        { get { return _ShowPersonalGroupDetail; } set { _ShowPersonalGroupDetail = value; } }
        private bool _ShowPersonalGroupDetail = true;

        #endregion

        /// <summary>
        /// Reads the element written by ToString. AutoReplyIndex is parsed as an int and every
        /// other child, MessageToSMS included, as a bool stored under its element name.
        /// </summary>
        public void LoadXml(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "AutoReplyIndex":
                        int i = 0;
                        int.TryParse(node.InnerText, out i);
                        InnerSetPropertyValue(node.Name, (ProposedData<int>)i);
                        break;
                    default:
                        bool v = false;
                        bool.TryParse(node.InnerText, out v);
                        InnerSetPropertyValue(node.Name, (ProposedData<bool>)v);
                        break;
                }
            }
        }

        public void LoadWndXml(XmlNode xmlNode)
        {
            // One int serves all cases. Each TryParse overwrites it, so a failed parse stores 0 in
            // the target field, not the previous value.
            int i = 0;
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Font":
                        // The font element also carries the text color, which ParseFontString
                        // passes to ParseColor.
                        ParseFontString(node.InnerText);
                        break;

                    case "LastX":
                        int.TryParse(node.InnerText, out i);
                        _lastX = i;
                        break;

                    case "LastY":
                        int.TryParse(node.InnerText, out i);
                        _lastY = i;
                        break;

                    case "LastWidth":
                        int.TryParse(node.InnerText, out i);
                        _lastWidth = i;
                        break;

                    case "LastHeight":
                        int.TryParse(node.InnerText, out i);
                        _lastHeight = i;
                        break;

                    case "LastInputAreaHeight":
                        int.TryParse(node.InnerText, out i);
                        _LastInputAreaHeight = i;
                        break;

                    case "ShowPortrait":
                        bool bb = false;
                        bool.TryParse(node.InnerText, out bb);
                        _ShowPortrait = bb;
                        break;

                    case "DefaultShareContentSavePath":
                        // Goes through the property setter, so a path equal to the current default
                        // is not stored.
                        DefaultShareContentSavePath = node.InnerText;
                        break;

                    case "WindowState":
                        int.TryParse(node.InnerText, out i);
                        _WindowState = i;
                        break;

                    case "GroupWindowState":
                        int.TryParse(node.InnerText, out i);
                        _GroupWindowState = i;
                        break;

                    case "ShowPersonalGroupDetail":
                        bool kv = false;
                        bool.TryParse(node.InnerText, out kv);
                        _ShowPersonalGroupDetail = kv;
                        break;
                }
            }
        }

        #region IUserConfig 成员

        /// <summary>
        /// Reads the element written by ToLocalUserCfg. A missing or unparsable PrintScreenType
        /// becomes 0, and unknown children are ignored.
        /// </summary>
        public void LoadLocalUserCfg(XmlNode node)
        {
            foreach (XmlNode subNode in node.ChildNodes)
            {
                switch (subNode.Name)
                {
                    case "DefaultMsgDir":
                        _defaultMsgHistoryDir = subNode.InnerText;
                        break;
                    case "PrintScreenType":
                        int p = 0;
                        int.TryParse(subNode.InnerText, out p);
                        _printScreenType = p;
                        break;
                    case "CurrentPortraitFileInfo":
                        _currentPortraitFileInfo = subNode.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Besides clearing the dictionary, resets the history folder and sets the share path to
        /// the current ImpsPathInfo default. Setting that path stores it in the field, so a later
        /// ToWndXml writes the path instead of an empty CDATA.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            _defaultMsgHistoryDir = string.Empty;
            _DefaultShareContentSavePath = (string)new ProposedData<string>(ImpsPathInfo.DefaultShareContentSavePath);
        }

        /// <summary>
        /// Removes these keys from the dictionary only. The values in fields such as _lastX and
        /// _font stay as they are.
        /// </summary>
        public void ClearWndCfg()
        {
            TryRemove("LastX");
            TryRemove("LastY");
            TryRemove("LastWidth");
            TryRemove("LastHeight");
            TryRemove("LastInputAreaHeight");
            TryRemove("ShowPortrait");
            TryRemove("DefaultShareContentSavePath");
            TryRemove("Font");
        }

        /// <summary>
        /// Removes the message-behaviour keys, so their getters fall back to defaults. It also
        /// empties the history folder field.
        /// </summary>
        public void ClearUserCfg()
        {
            TryRemove("ShowLatestMessages");
            TryRemove("ShowTimestampEveryMsg");
            TryRemove("save-message");
            TryRemove("EnterToSend");
            TryRemove("AutoReplyEnabled");
            TryRemove("AutoReplyIndex");
            _defaultMsgHistoryDir = string.Empty;
        }
        /// <summary>
        /// Pairs with LoadXml. Each element name is the dictionary key, which is why
        /// SendMessageByEnterKey is written as "EnterToSend".
        /// </summary>
        public override string ToString()
        {
            string rtn = string.Format("<{0}>", RootNode);
            rtn += string.Format("<{0}>{1}</{0}>", "ShowLatestMessages", ShowLatestMessages.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "ShowTimestampEveryMsg", ShowTimestampEveryMsg.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "EnterToSend", SendMessageByEnterKey.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "AutoReplyEnabled", AutoReplyEnabled.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "MessageToSMS", MessageToSMS.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "AutoReplyIndex", AutoReplyIndex);
            rtn += string.Format("</{0}>", RootNode);
            return rtn;
        }
        public string ToWndXml()
        {
            string rtn = string.Format("<{0}>", RootNode);
            // Writes the raw field, not the property. An unset path therefore writes an empty
            // CDATA, and the getter's fallback applies again after loading.
            rtn += string.Format("<{0}><![CDATA[{1}]]></{0}>", "DefaultShareContentSavePath", _DefaultShareContentSavePath);
            rtn += string.Format("<{0}>{1}</{0}>", "Font", StrFont);

            rtn += string.Format("<{0}>{1}</{0}>", "LastX", LastX);
            rtn += string.Format("<{0}>{1}</{0}>", "LastY", LastY);
            rtn += string.Format("<{0}>{1}</{0}>", "LastWidth", LastWidth);
            rtn += string.Format("<{0}>{1}</{0}>", "LastHeight", LastHeight);
            rtn += string.Format("<{0}>{1}</{0}>", "LastInputAreaHeight", LastInputAreaHeight);
            rtn += string.Format("<{0}>{1}</{0}>", "ShowPortrait", ShowPortrait.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "WindowState", WindowState.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "GroupWindowState", GroupWindowState.ToString());
            rtn += string.Format("<{0}>{1}</{0}>", "ShowPersonalGroupDetail", ShowPersonalGroupDetail.ToString());

            rtn += string.Format("</{0}>", RootNode);
            return rtn;
        }
        /// <summary>
        /// Pairs with LoadLocalUserCfg. Both path-like values go in CDATA sections, and the
        /// portrait info includes the Sid fallback when the field is empty.
        /// </summary>
        public string ToLocalUserCfg()
        {
            string rtn = string.Format("<{0}>", RootNode);
            rtn += string.Format("<{0}><![CDATA[{1}]]></{0}>", "DefaultMsgDir", DefaultMsgHistoryDir);
            rtn += string.Format("<{0}><![CDATA[{1}]]></{0}>", "CurrentPortraitFileInfo", CurrentPortraitFileInfo);
            rtn += string.Format("<{0}>{1}</{0}>", "PrintScreenType", PrintScreenType.ToString());
            rtn += string.Format("</{0}>", RootNode);
            return rtn;
        }

        /// <summary>
        /// Reads "key=value" pairs in the order StrFont writes them and replaces _font only if all
        /// four parts are handled without an exception. If an exception occurs, the existing font
        /// is kept.
        /// </summary>
        private void ParseFontString(string input)
        {
            try
            {
                string[] fontArr = input.Split(',');
                // Joins everything after the fourth part back into it. Example: "…,Style=Bold,
                // Italic" splits into "Style=Bold" and " Italic", which are rejoined into
                // "Style=Bold, Italic" for Enum.Parse.
                for (int i = 4; i < fontArr.Length; i++)
                {
                    fontArr[3] += "," + fontArr[i];
                }
                // Fallbacks for keys that are absent or have no '='. These differ from the field
                // default: the size is 11 here, not 10.5.
                StringBuilder sb = new StringBuilder("宋体");
                float fs = 11.0F;
                FontStyle fstyle = FontStyle.Regular;

                // With fewer than four comma parts, fontArr[i] throws, and the catch leaves _font
                // unchanged. The color may already be applied, because Color is the first part.
                for (int i = 0; i < 4; i++)
                {
                    string[] subfontArr = fontArr[i].Split('=');
                    switch (subfontArr[0])
                    {
                        case "Name":
                            if (subfontArr.Length < 2) continue;
                            sb.Remove(0, sb.Length);
                            sb.Append(subfontArr[1]);
                            break;

                        case "Size":
                            if (subfontArr.Length < 2) continue;
                            // A size that fails to parse becomes 0. The Font constructor rejects a
                            // size of 0, so the font is not replaced.
                            float.TryParse(subfontArr[1], out fs);
                            break;

                        case "Style":
                            if (subfontArr.Length < 2) continue;
                            // Accepts comma-joined flag names such as "Bold, Italic". An unknown
                            // name throws and the font is not replaced.
                            fstyle = (FontStyle)Enum.Parse(typeof(FontStyle), subfontArr[1]);
                            break;

                        case "Color":
                            if (subfontArr.Length < 2) continue;
                            ParseColor(subfontArr[1]);
                            break;
                    }
                }
                this._font = new Font(sb.ToString(), fs, fstyle);
            }
            catch
            {
                //已经加载过了，不处理
            }
        }

        private void ParseColor(string input)
        {
            try
            {
                string[] fontArr = input.Split('.');
                int a = 0, r = 0, g = 0, b = 0;
                for (int i = 0; i < fontArr.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            int.TryParse(fontArr[i], out a);
                            break;

                        case 1:
                            int.TryParse(fontArr[i], out r);
                            break;

                        case 2:
                            int.TryParse(fontArr[i], out g);
                            break;

                        case 3:
                            int.TryParse(fontArr[i], out b);
                            break;
                    }
                }
                // Color.FromArgb throws for any part outside 0 to 255. The catch then keeps the
                // previous Color.
                this.Color = Color.FromArgb(a, r, g, b);
            }
            catch
            {
                //已经加载过了，不处理
            }
        }

        internal void ResetProposedProperties()
        {
            InnerResetProposedProperties();
        }

        /// <summary>
        /// Names the root element in all three XML outputs of this class.
        /// </summary>
        public string RootNode
        {
            get { return "ConversationSetting"; }
        }

        public void ClearLocalUserCfg()
        {
        }

        #endregion
    }

}
