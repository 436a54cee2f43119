/*
 * Builds one process-wide, read-only key/value table when the type is first used, and exposes it
 * both as typed properties and as an IDictionary<string,string>. The private constructor fills the
 * table in a fixed order: the entry assembly's version, then key=value pairs from its
 * AssemblyConfigurationAttribute, then the AppSettings entries of Client.config, then those of
 * ClientFixed.config. Each source adds a key only if it is absent, so the first source to supply a
 * key wins and later files cannot override it. The typed properties read that table and fall back
 * to built-in literals. Every mutating dictionary member throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using Imps.Client.Resource;
using System.Xml;

namespace Imps.Client.Core
{
    /// <summary>
    /// 固化于客户端的配置，一般情况下，程序启动后就不再改变
    /// </summary>
    public class FixedClientSetting : IDictionary<string, string>
    {
        private const string _cfgFile = "Client.config";
        private const string _noUpdateAbleCfgFile = "ClientFixed.config";
        private const string _ourNamespace = "Imps.Client.Core.Configuration";
        private const string _rootNodeName = "AppSettings";

        /// <summary>
        /// Created on first use of the type, so all file and assembly reads happen once, at that
        /// moment; Instance only hands this object out.
        /// </summary>
        private static FixedClientSetting _instance = new FixedClientSetting();

        private static XmlDocument _cfgXmlDoc = new XmlDocument();

        /// <summary>
        /// Cache for ShareContentType; it stays null until the first read parses the setting.
        /// </summary>
        private ShareContentType? _shareContentType;

        /// <summary>
        /// The merged table. It is filled only inside the constructor, and no member here changes
        /// it afterwards.
        /// </summary>
        private Dictionary<string, string> _dic = new Dictionary<string, string>();
        /// <summary>
        /// The call order sets precedence. Keys from the entry assembly and Client.config are added
        /// first, so ClientFixed.config only contributes keys that none of them defined.
        /// </summary>
        private FixedClientSetting()
        {
            InitUpdateAbleCfg();
            InitNoUpdateAbleCfg();
        }

        private void InitUpdateAbleCfg()
        {
            if (!this._dic.ContainsKey("Version"))
            {
                Version ver = Assembly.GetEntryAssembly().GetName().Version;
                string strVer = "{0}.{1}.{2}";
                strVer = string.Format(strVer, ver.Major.ToString(), ver.Minor.ToString(), 
                    ver.Build.ToString().PadLeft(4, '0'));
                this._dic.Add("Version", strVer);
            }

            // Each configuration string is read as key=value pairs separated by semicolons. A
            // segment such as "a=b=c", or one with no '=', splits into a count other than two and
            // is skipped. A key that is already present is skipped too.
            object[] attrs =
                Assembly.GetEntryAssembly().GetCustomAttributes(
                typeof(AssemblyConfigurationAttribute), false);
            foreach (AssemblyConfigurationAttribute o in attrs)
            {
                string configureString = o.Configuration;
                string[] configures = configureString.Split(';');
                foreach (string vPair in configures)
                {
                    string[] vKeyValue = vPair.Split('=');
                    if (null != vKeyValue && vKeyValue.Length == 2
                        && !this._dic.ContainsKey(vKeyValue[0]))
                    {
                        this._dic.Add(vKeyValue[0], vKeyValue[1]);
                    }
                }
            }

            // Only children of the AppSettings element under the document element are read, and
            // each needs key and value attributes. Any exception, such as a missing AppSettings
            // element or attribute, ends the loop silently and keeps the entries added before it.
            XmlDocument doc = this.GetCfgXml();
            try
            {
                XmlNode root = doc.DocumentElement.SelectSingleNode(_rootNodeName);
                foreach (XmlNode node in root.ChildNodes)
                {
                    if(node is XmlComment)
                        continue;
                    if (!this._dic.ContainsKey(node.Attributes["key"].Value))
                        this._dic.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }
            catch
            { }
        }

        private void InitNoUpdateAbleCfg()
        {
            // ClientFixed.config is resolved against the startup path and is optional. When it is
            // absent nothing is added, and no default file is generated for it.
            string path = System.IO.Path.Combine(ImpsPathInfo.StartupPath,
                _noUpdateAbleCfgFile);
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
            {
                try
                {
                    doc.Load(path);
                    XmlNode root = doc.DocumentElement.SelectSingleNode(_rootNodeName);
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node is XmlComment)
                            continue;
                        if (!this._dic.ContainsKey(node.Attributes["key"].Value))
                            this._dic.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Returns the Client.config document. When the file is missing or fails to load, the
        /// embedded default resource is used instead, and that default is written out through
        /// SaveAppSetting in both cases.
        /// </summary>
        private XmlDocument GetCfgXml()
        {
            string path = System.IO.Path.Combine(ImpsPathInfo.StartupPath, _cfgFile);
            XmlDocument doc = new XmlDocument();
            if (!File.Exists(path))
            {
                doc.Load(this.GetDefaultAppSetingXml());
                try
                {
                    this.SaveAppSetting(doc);
                }
                catch
                { }
            }
            else
            {
                try
                {
                    doc.Load(path);
                }
                catch
                { 
                    // If the existing file fails to load, its content is replaced on disk by the
                    // embedded default.
                    doc.Load(this.GetDefaultAppSetingXml());
                    this.SaveAppSetting(doc);
                }
            }
            return doc;
        }

        private Stream GetDefaultAppSetingXml()
        {
            // The default settings come from a manifest resource of the executing assembly, not
            // from disk.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Imps.Client.Core.Configuration.defaultAppSetting.xml");
        }

        /// <summary>
        /// Writes the document as UTF-8 to the path held in _cfgFile. Every error is swallowed, so
        /// a failed save does not stop loading.
        /// </summary>
        private void SaveAppSetting(XmlDocument xmlCfg)
        {
            try
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(_cfgFile, Encoding.UTF8))
                {
                    xmlCfg.Save(xmlWriter);
                }
            }
            catch
            { }
        }

		#region 公共属性
        public static FixedClientSetting Instance
        {
            get
            {
                return _instance;
            }
        }

        public OemSetting OemSetting
        {
            get { return OemSetting.Instance; }
        }

        public string AppEnglishName
        {
            get { return AppDictionary.ShortEnglishName; }
        }

        public string AppName
        {
            get { return AppDictionary.ShortLocalName; }
        }

		/// <summary>
		/// 飞信导航服务器地址。
		/// </summary>
		[ConfigCategory(ConfigCategory.LocalFixed)]
		public string NavigatorServerUri
		{
			get 
            {
				// A configured Navigator value wins, even an empty one; only a missing key yields
				// this built-in address.
				string value = "http://nav.im-service.example/nav/getsystemconfig.aspx";
                if (this._dic.ContainsKey("Navigator"))
                {
                    value = this._dic["Navigator"];
                }
                return value;
			}
		}

        /// <summary>
        /// 指示是否为Debug版本
        /// </summary>
        [ConfigCategory(ConfigCategory.LocalFixed)]
        public bool IsDebugEdtion
        {
            // TryGetValue leaves the string null when the key is missing, and Boolean.TryParse
            // fails on null and on any text other than true or false (case-insensitive), so both
            // cases read as false. SupportGalrotro, IsTraceEnabled, ShowChatTime and
            // Debug_TestHttpConnection follow the same rule.
            get
            {
                string jsonDebugEdtion;
                this.TryGetValue("DebugEdtion", out jsonDebugEdtion);
                bool isDebugEdtion;
                if (Boolean.TryParse(jsonDebugEdtion, out isDebugEdtion))
                {
                    return isDebugEdtion;
                }
                else
                    return false;
            }
        }

        [ConfigCategory(ConfigCategory.LocalFixed)]
        public bool SupportGalrotro
        {
             get
            {
                string sv;
                this.TryGetValue("SupportGalrotro", out sv);
                bool v;
                if (Boolean.TryParse(sv, out v))
                {
                    return v;
                }
                else
                    return false;
             }
        }

        [ConfigCategory(ConfigCategory.LocalFixed)]
        public bool IsTraceEnabled
        {
           get
            {
                string jsonTraceEnabled;
                this.TryGetValue("TraceEnabled", out jsonTraceEnabled);
                bool isTraceEnabled;
                if (Boolean.TryParse(jsonTraceEnabled, out isTraceEnabled))
                {
                    return isTraceEnabled;
                }
                else
                    return false;
            }
        }

        [ConfigCategory(ConfigCategory.LocalFixed)]
        public bool ShowChatTime
        {
            get
            {
                string jsonShowChatTime;
                this.TryGetValue("ShowChatTime", out jsonShowChatTime);
                bool isShowChatTime;
                if (Boolean.TryParse(jsonShowChatTime, out isShowChatTime))
                {
                    return isShowChatTime;
                }
                else
                    return false;
            }
        }

        [ConfigCategory(ConfigCategory.LocalFixed)]
        public string DefaultLanguage
        {
            get 
            {
                // A configured value is returned even if it is empty; only a missing key yields
                // zh-CN.
                string value = "zh-CN";
                if (this._dic.ContainsKey("DefaultLanguage"))
                {
                    value = this._dic["DefaultLanguage"];
                }
                return value;
            }
        }

		/// <summary>
		/// 获取飞信客户端当前版本。
		/// </summary>
		public string Version
		{
                get
                {
                    // The constructor always adds Version first, so once construction has
                    // completed this literal is not reached.
                    string value = "2.0.0.0";
                    if (this._dic.ContainsKey("Version"))
                    {
                        value = this._dic["Version"];
                    }
                    return value;
                }
		}

        public DateTime BuildDate
        {
            get 
            {
                // A missing BuildDate key makes the indexer throw KeyNotFoundException, which is
                // caught and answered with the current time.
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime.TryParse(this._dic["BuildDate"], out dt);
                    return dt;
                }
                catch
                {
                    return DateTime.Now;
                }
            }
        }

        public bool Debug_TestHttpConnection
        {
            get 
            {
                string jsonValue;
                this.TryGetValue("Debug_TestHttpConnection", out jsonValue);
                bool value;
                if (Boolean.TryParse(jsonValue, out value))
                {
                    return value;
                }
                else
                    return false;
            }
        }

		/// <summary>
		/// 获取允许的分享类型
		/// </summary>
		public ShareContentType ShareContentType
		{
			get
			{
				// The value is parsed once and cached. It is read as base 16, so "1F" becomes 31
				// before the cast. It stays All when the key is missing, empty or not valid
				// hexadecimal.
				if (!_shareContentType.HasValue)
				{
					_shareContentType = ShareContentType.All;
					string json;
					this.TryGetValue("ShareContentType", out json);
					if (!string.IsNullOrEmpty(json))
					{
						try
						{
							_shareContentType = (ShareContentType)Convert.ToInt32(json, 16);
						}
						catch
						{ }
					}
				}
				return _shareContentType.Value;
			}
		}

        public string Debug_MobileEmailCheckInterval
        {
            get
            {
                string jsonValue;
                this.TryGetValue("Debug_MobileEmailCheckInterval", out jsonValue);
                return jsonValue;
            }
        }

        public bool SingleInstance
        {
            // Unlike the other flags, a missing or unparseable value here means true.
            get
            {
                string jsonValue;
                this.TryGetValue("SingleInstance", out jsonValue);
                bool value;
                if (Boolean.TryParse(jsonValue, out value))
                {
                    return value;
                }
                else
                    return true;
            }
        }

        public string Debug_LiveupdateUrl
        {
            get 
            {;
                // Reads the key Debug_LiveUpdateUrl, which is spelled differently from the
                // property name; a missing key gives an empty string.
                string value = string.Empty;
                if (this._dic.ContainsKey("Debug_LiveUpdateUrl"))
                {
                    value = this._dic["Debug_LiveUpdateUrl"];
                }
                return value;
            }
        }

        public int HTKeepAliveInterval
        {
            get 
            {
                int value = 30;
                if(this._dic.ContainsKey("HTKeepAliveInterval"))
                {
                    int.TryParse(this._dic["HTKeepAliveInterval"], out value);
                }
                return value;
            }
        }
		/// <summary>
		/// 获取飞信SDK的联系协议（HT|SIP）
		/// </summary>
        public string HTMode
        {
            get
            {
                // "Nav" is returned only when HTMode is not configured; a configured value is
                // returned as is.
                string value = "Nav";
                if (this._dic.ContainsKey("HTMode"))
                {
                    value = this._dic["HTMode"];
                }
                return value;
            }
        }

        /// <summary>
        /// STUN服务器地址，用于穿越NAT的protocol
        /// </summary>
        public string Debug_STUNServerUrl
        {
            get 
            {
                string value = string.Empty;
                if (this._dic.ContainsKey("Debug_STUNServerUrl"))
                {
                    value = this._dic["Debug_STUNServerUrl"];
                }
                return value;
            }
        }

        public string Debug_LiveUpdateSwitch
        {
            get
            {
                string value;
                // A missing key gives "Default"; a present but empty value is returned unchanged.
                if (!this.TryGetValue("Debug_LiveUpdateSwitch", out value))
                    value = "Default";
                return value;
            }
        }

		/// <summary>
		/// 获取 Logger 可用的配置参数字符串。
		/// </summary>
		public string LoggerArgs
		{
			get
			{
                // A configured LoggerArgs string replaces this whole default; the individual
                // fields are not merged.
                string value = "Folder=%AppData%\\Lornelix\\Log;Type=1;HisLen=9;Threshold=10;Category=11001";
                if (this._dic.ContainsKey("LoggerArgs"))
                {
                    value = this._dic["LoggerArgs"];
                }
                return value;
			}
		}

        /// <summary>
        /// 获取查询开通无参聊天的语言内容。
        /// </summary>
        public string KTSmsCode
        {
            get
            {
                return "KTFX";
            }
        }

        /// <summary>
        /// A run-time flag that is not read from any configuration; callers set and read it
        /// directly.
        /// </summary>
        private bool _duringDebug;
        public bool DuringDebug
        {
            get { return _duringDebug; }
            set { _duringDebug = value; }
        }
		#endregion

        #region 网页链接
        /// <summary>
        /// 系统设置中查看如何使用飞信中的帮助链接
        /// </summary>
        public string HelpPage
        {
            get 
            {
                string value = "http://www.im-service.example/pchelp0.aspx";
                if (this._dic.ContainsKey("HelpPage"))
                {
                    value = this._dic["HelpPage"];
                }
                return value;
            }
        }

        /// <summary>
        /// 启动是联网检测页面
        /// </summary>
        public string TestConnectionUrl
        {
            get
            {
                string value = "https://nav.im-service.example/nav/tc.aspx";
                if (this._dic.ContainsKey("TestConnectionUrl"))
                {
                    value = this._dic["TestConnectionUrl"];
                }
                return value;
            }
        }
        #endregion

        #region 获取个性化功能码等信息URL
        public int MaxInviteRequestNameLength
        {
            get { return 10; }
        }

        public int MaxInviteIICNameLength
        {
            get { return 10; }
        }


        public string ChangePasswordNo
        {
            get
            {
                // Unlike HelpPage, an empty configured value also falls back to the literal,
                // because only a non-empty value is returned. LinkType, Branch and SelfServiceUrl
                // follow the same rule.
                string value = string.Empty;
                if (this._dic.ContainsKey("ChangePasswordNo"))
                {
                    value = this._dic["ChangePasswordNo"];
                }
                if (value.Length > 0)
                    return value;
                else
                    return "12520050";
            }
        }

        public string LinkType
        {
            get 
            {
                string value = string.Empty;
                if (this._dic.ContainsKey("LinkType"))
                {
                    value = this._dic["LinkType"];
                }
                if (value.Length > 0)
                    return value;
                else
                    return "Salamander";
            }
        }

        public string Branch
        {
            get 
            {
                string value = string.Empty;
                if (this._dic.ContainsKey("Branch"))
                {
                    value = this._dic["Branch"];
                }
                if (value.Length > 0)
                    return value;
                else
                    return "Default";
            }
        }

        public string SmsNo
        {
            get
            {
                return "10086";
            }
        }

        public string SelfServiceUrl
        {
            get
            {
                string value = string.Empty;
                if (this._dic.ContainsKey("SelfServiceUrl"))
                {
                    value = this._dic["SelfServiceUrl"];
                }
                if (value.Length > 0)
                    return value;
                else
                    return "http://www.im-service.example/account_jbzl.aspx";
            }
        }
        #endregion

        #region IDictionary<string,string> 成员

        /// <summary>
        /// All mutating IDictionary members throw, consistent with IsReadOnly returning true; reads
        /// go straight to the internal table.
        /// </summary>
        public void Add(string key, string value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ContainsKey(string key)
        {
            return this._dic.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return this._dic.Keys; }
        }

        public bool Remove(string key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool TryGetValue(string key, out string value)
        {
            return this._dic.TryGetValue(key, out value);
        }

        public ICollection<string> Values
        {
            get { return this._dic.Values; }
        }

        public string this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for an absent key, so use TryGetValue or ContainsKey
                // to probe first.
                return this._dic[key];
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,string>> 成员

        public void Add(KeyValuePair<string, string> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// This throws like the mutators, so settings must be copied by enumerating them instead.
        /// </summary>
        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count
        {
            get { return this._dic.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,string>> 成员

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // Enumerates the internal table directly. Nothing modifies the table after
            // construction, so enumeration is not interrupted by changes.
            return this._dic.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._dic.GetEnumerator();
        }

        #endregion
    }
}
