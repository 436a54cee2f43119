/*
 * Holds the system configuration pushed by the server as keyed values in the PropertyDictionary
 * base, and exposes them through typed setting objects. Each of those objects is built with a
 * reference to this instance, except PermissionSetting, which comes from its shared Instance. Each
 * Init* method takes one XML section and stores every child element's content under a key. It also
 * records the section's version attribute under its own key, using 0 when the attribute is missing
 * or not a number. The *Verion properties read those version keys back, and several of them report
 * 0 when required addresses are empty. ToString rebuilds the sections as XML text from the typed
 * getters so they can be saved locally.
 */
using System.Text;
using System.Xml;
namespace Imps.Client.Core
{
    public class SystemSetting : PropertyDictionary
    {
        //系统配置
        //这些配置，都是最后从系统参数。属性来直接获取的
        //在保存到本地的时候，也是直接将所有属性保存的
        ServerUriSetting _serverUriSetting;
        FileShareSetting _fileShareSetting;
        PortraitSetting _portraitSetting;
        SvcNoSetting _svcNoSetting;

        HintsSetting _hintsSetting;
        MsgHistorySetting _msgHistorySetting;
        IvrSetting _ivrSetting;
        SysSmsSetting _sysSmsSetting;
        SysConversationSetting _sysConversationSetting;
        BuddyListSetting _buddyListSetting;
        PermissionSetting _permissionSetting;
        CarrierSetting _carrierSetting;
        SysClientConfig _sysClientSetting;
        GroupMsgSetting _groupMsgSetting; 
        /// <summary>
        /// Kept as a plain field rather than in the property store, so Clear does not reset it and
        /// ToString does not save it.
        /// </summary>
        bool _recordeMyLog = false;
        /// <summary>
        /// Every sub-setting except PermissionSetting gets `this`, so they all work against this
        /// instance's store. The last line puts this instance into FuncLimitedSetting's static
        /// SystemSetting, so constructing another SystemSetting replaces that reference.
        /// </summary>
        internal SystemSetting()
        {
            _serverUriSetting = new ServerUriSetting(this);
            _fileShareSetting = new FileShareSetting(this);
            _portraitSetting = new PortraitSetting(this);
            _svcNoSetting = new SvcNoSetting(this);
            _hintsSetting = new HintsSetting(this);
            _msgHistorySetting = new MsgHistorySetting(this);
            _ivrSetting = new IvrSetting(this);
            _sysSmsSetting = new SysSmsSetting(this);
            _sysConversationSetting = new SysConversationSetting(this);
            _buddyListSetting = new BuddyListSetting(this);
            _permissionSetting = PermissionSetting.Instance;
            _carrierSetting = new CarrierSetting(this);
            _sysClientSetting = new SysClientConfig(this);
            _groupMsgSetting = new GroupMsgSetting(this);
            FuncLimitedSetting.SystemSetting = this;
        }

        public bool RecordMyLog
        {
            get { return _recordeMyLog; }
            set { _recordeMyLog = value; }
        }

        public GroupMsgSetting GroupMsgSetting
        {
            get { return _groupMsgSetting; }
        }
        public string NavigatorServerUri
        {
            get
            {
                // A missing "Navigator" key yields the empty default, which switches to the fixed
                // client value. A stored empty string does the same.
                string result = InnerGetPropertyValue<string>("Navigator", string.Empty);
                if (result == string.Empty)
                    result = FixedClientSetting.Instance.NavigatorServerUri;

                return result;
            }
            internal set { InnerSetPropertyValue<string>("Navigator", value); }

        }

        /// <summary>
        /// Lives outside the property store, so Clear has to reset it explicitly (see Clear below).
        /// </summary>
        string _clientVersion = string.Empty;
        internal string ClientVersion
        {
            get
            {
                return _clientVersion;
            }
            set
            {
                _clientVersion = value;
            }
        }

        /// <summary>
        /// 配置的SSi客户端域名
        /// </summary>
        public ServerUriSetting ServerUriSetting
        {
            get
            {
                return _serverUriSetting;
            }
        }

        /// <summary>
        /// 服务地址版本号
        /// </summary>
        public int SvrUriVerion
        {
            get
            {
                #region 处理配置不全的问题
                // An incomplete address set reads as version 0 whatever "SvrUriVer" holds. For
                // example, a stored version of 12 with an empty SipcProxy returns 0.
                if (string.IsNullOrEmpty(ServerUriSetting.SipcProxy) || string.IsNullOrEmpty(ServerUriSetting.UriSsiAppSignIn))
                {
                    return 0;
                }
                #endregion
                return InnerGetPropertyValue<int>("SvrUriVer");
            }

        }

        /// <summary>
        /// 自有客服配置属性
        /// </summary>
        public SysClientConfig SysClientSetting
        {
            get
            {
                return _sysClientSetting;
            }
        }

        /// <summary>
        /// 自有客服配置版本号
        /// </summary>
        public int SysClientConfigVersion
        {
            get
            {
                #region 处理配置不全的问题
                // Same gate as SvrUriVerion. If either client-config URL is empty, the version
                // reads as 0 instead of the stored "client-config-version".
                if (string.IsNullOrEmpty(SysClientSetting.NN_FreeChargeDescUrl) || string.IsNullOrEmpty(SysClientSetting.NN_IvrChargeDesc))
                {
                    return 0;
                }
                #endregion
                return InnerGetPropertyValue<int>("client-config-version");
            }
        }
        /// <summary>
        /// 资源限制属性，发图片，视频，语音的
        /// </summary>
        public FileShareSetting FileShareSetting
        {
            get
            {
                return _fileShareSetting;
            }
        }
        /// <summary>
        /// 头像属性
        /// </summary>
        public PortraitSetting PortraitSetting
        {
            get
            {
                return _portraitSetting;
            }
        }
        /// <summary>
        /// SvcNo属性
        /// </summary>
        public SvcNoSetting SvcNoSetting
        {
            get
            {
                return _svcNoSetting;
            }
        }
        /// <summary>
        /// 消息历史记录属性
        /// </summary>
        public MsgHistorySetting MsgHistorySetting
        {
            get
            {
                return _msgHistorySetting;
            }
        }


        /// <summary>
        /// SvcNo版本号
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int SvcNoVerion
        {
            get
            {
                return InnerGetPropertyValue<int>("SvcNoVer");
            }
        }

        /// <summary>
        /// 管理端提示语
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public HintsSetting HintsSetting
        {
            get { return _hintsSetting; }
        }

        /// <summary>
        /// 管理端提示语版本号
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int HintsVerion
        {
            get
            {
                return InnerGetPropertyValue<int>("HintsVer");
            }
        }

        /// <summary>
        /// Written by InitParameters from the parameters section's version attribute, and written
        /// back as that section's version by GetParametersXml.
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int ParamsVerion
        {
            get
            {
                return InnerGetPropertyValue<int>("ParamsVerion");
            }
        }

        /// <summary>
        /// Http服务器地址版本号
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int HttpAppUriVerion
        {
            get
            {
                #region 处理配置不全的问题
                // An empty tab-info address forces 0. GetHttpSvrUriXml writes this property as the
                // section version, so such a configuration is saved with version="0".
                if (string.IsNullOrEmpty(ServerUriSetting.UriGetTabInfo))
                {
                    return 0;
                }
                #endregion
                return InnerGetPropertyValue<int>("HttpAppUriVerion");
            }
        }

        /// <summary>
        /// 系统短信属性
        /// </summary>
        public SysSmsSetting SysSmsSetting
        {
            get
            {
                return _sysSmsSetting;
            }
        }
        /// <summary>
        /// 会话属性
        /// </summary>
        public SysConversationSetting SysConversationSetting
        {
            get
            {
                return _sysConversationSetting;
            }
        }

        /// <summary>
        /// 好友列表属性
        /// </summary>
        public BuddyListSetting BuddyListSetting
        {
            get
            {
                return _buddyListSetting;
            }
        }

        /// <summary>
        /// 权限属性
        /// </summary>
        public PermissionSetting PermissionSetting
        {
            get
            {
                return _permissionSetting;
            }
        }

        /// <summary>
        /// 运营商配置属性
        /// </summary>
        public CarrierSetting CarrierSetting
        {
            get
            {
                return _carrierSetting;
            }
        }

        /// <summary>
        /// IVR配置属性
        /// </summary>
        public IvrSetting IvrSetting
        {
            get { return _ivrSetting; }
        }


        #region /////////////////////////////   以下是初始化部分        ////////////////////////////
        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="xmlNode"></param>
        public void InitParameters(XmlNode xmlNode)
        {
            // Every child element is stored under its own element name, so a repeated name writes
            // to the same key again.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    // These three elements carry non-numeric content. They are stored as raw
                    // InnerXml strings, and `continue` keeps the integer path below from
                    // overwriting them with 0.
                    case "portrait-file-type":
                    case "forbidden-share-content-type":
                    case "max-emotion-pic-rect":
                        InnerSetPropertyValue<string>(node.Name, node.InnerXml);
                        continue;
                    default:
                        break;
                }
                int value = 0;
                // TryParse sets value to 0 on failure. Text such as "abc", or a number above
                // int.MaxValue such as "3000000000", is therefore stored as 0 rather than
                // throwing.
                int.TryParse(node.InnerText,out value);
                InnerSetPropertyValue<int>(node.Name, value);
            }

            int version = 0;
            // Checking for the attribute first keeps the indexer lookup from returning null. A
            // section without a version attribute, or with one that does not parse, ends up
            // recorded as version 0.
            if (xmlNode.Attributes.Count>0 && xmlNode.Attributes["version"] != null)
            {
                string valueString = xmlNode.Attributes["version"].Value;
                if (valueString != null)
                {
                    int.TryParse(valueString, out version);
                }
            }
            // The key must match the one the ParamsVerion getter reads.
            InnerSetPropertyValue<int>("ParamsVerion", version);
        }

        /// <summary>
        /// 初始化SvcNo，分机号
        /// </summary>
        /// <param name="xmlNode"></param>
        public void InitSvcNo(XmlNode xmlNode)
        {
            // Every child is parsed as a long, with no string exceptions. Unparsable or
            // out-of-range text is stored as 0, and the version goes to "SvcNoVer", which
            // SvcNoVerion reads.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                long value = 0;
                long.TryParse(node.InnerText, out value);
                InnerSetPropertyValue<long>(node.Name, value);
            }

            int version = 0;
            if (xmlNode.Attributes.Count > 0 && xmlNode.Attributes["version"] != null)
            {
                string valueString = xmlNode.Attributes["version"].Value;
                if (valueString != null)
                {
                    int.TryParse(valueString, out version);
                }
            }
            InnerSetPropertyValue<int>("SvcNoVer", version);
        }
        /// <summary>
        /// 初始化服务地址
        /// </summary>
        internal void InitSvrUriSetting(XmlNode xmlNode)
        {
            // Addresses keep their InnerXml, so escaped characters such as "&amp;" stay escaped in
            // the stored string. GetHttpSvrUriXml can then write them back without escaping them
            // again.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                InnerSetPropertyValue<string>(node.Name, node.InnerXml);
            }

            int version = 0;
            if (xmlNode.Attributes.Count > 0 && xmlNode.Attributes["version"] != null)
            {
                string valueString = xmlNode.Attributes["version"].Value;
                if (valueString != null)
                {
                    int.TryParse(valueString, out version);
                }
            }
            // Read back by SvrUriVerion, which still returns 0 when SipcProxy or UriSsiAppSignIn
            // is empty.
            InnerSetPropertyValue<int>("SvrUriVer", version);
        }

        /// <summary>
        /// Unlike the other Init methods, the key comes from each child's key attribute and the
        /// value from its value attribute; the element name is ignored. For example, `&lt;item
        /// key="k" value="v"/&gt;` stores "v" under "k".
        /// </summary>
        internal void InitSysClientConfig(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                // Attributes is null for non-element children such as text or comments, so those
                // are skipped before the indexer is used.
                if (node.Attributes == null)
                    continue;
                XmlAttribute keyAttr = node.Attributes["key"];
                XmlAttribute valueAttr = node.Attributes["value"];

                // A child missing either attribute is skipped without storing anything.
                if (keyAttr != null && valueAttr != null)
                {
                    InnerSetPropertyValue(keyAttr.Value, valueAttr.Value);
                }
            }

            int version = 0;
            if (xmlNode.Attributes.Count > 0 && xmlNode.Attributes["version"] != null)
            {
                string valueString = xmlNode.Attributes["version"].Value;
                // An empty version string is skipped here. TryParse would also have left it at 0,
                // so the result is the same.
                if (!string.IsNullOrEmpty(valueString))
                {
                    int.TryParse(valueString, out version);
                }
            }
            InnerSetPropertyValue<int>("client-config-version", version);
        }

        /// <summary>
        /// 初始化Http服务器地址
        /// </summary>
        /// <param name="xmlNode"></param>
        public void InitHttpSvrUriSetting(XmlNode xmlNode)
        {
            // Like InitSvrUriSetting, it keeps InnerXml so escaped characters stay escaped.
            // GetHttpSvrUriXml can then insert the stored values into its output unchanged.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                InnerSetPropertyValue<string>(node.Name, node.InnerXml);
            }

            int version = 0;
            if (xmlNode.Attributes.Count > 0 && xmlNode.Attributes["version"] != null)
            {
                string valueString = xmlNode.Attributes["version"].Value;
                if (valueString != null)
                {
                    int.TryParse(valueString, out version);
                }
            }
            InnerSetPropertyValue<int>("HttpAppUriVerion", version);
        }

        /// <summary>
        /// 初始化提示语
        /// </summary>
        /// <param name="xmlNode"></param>
        public void InitHintsSetting(XmlNode xmlNode)
        {
            // Hints use InnerText, so entities are unescaped in the stored value: "&amp;" is
            // stored as "&". This differs from the address sections, which keep escaping.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                InnerSetPropertyValue<string>(node.Name, node.InnerText);
            }

            int version = 0;
            if (xmlNode.Attributes.Count > 0 && xmlNode.Attributes["version"] != null)
            {
                string valueString = xmlNode.Attributes["version"].Value;
                if (valueString != null)
                {
                    int.TryParse(valueString, out version);
                }
            }
            InnerSetPropertyValue<int>("HintsVer", version);
        }

        /// <summary>
        /// Internal pass-throughs to the base class's Inner accessors. They let other code in the
        /// assembly read and write arbitrary keys in this store.
        /// </summary>
        internal T GetPropertyValue<T>(string propertyKey)
        {
            return this.InnerGetPropertyValue<T>(propertyKey);
        }
        internal T GetPropertyValue<T>(string propertyKey, T defaultValue)
        {
            return this.InnerGetPropertyValue<T>(propertyKey, defaultValue);
        }
        internal void SetPropertyValue<T>(string propertyKey, T objValue)
        {
            this.InnerSetPropertyValue<T>(propertyKey, objValue);
        }
        #endregion
        #region /////////////////////////////   以下是本地化保存部分       /////////////////////////////
        /// <summary>
        /// Concatenates seven section fragments in a fixed order with no enclosing root element.
        /// The result is a sequence of sibling elements rather than a single XML document.
        /// Portrait, file-share, history, buddy, SMS, IVR, group and emotion values are not saved
        /// by their own objects. They travel inside the parameters and http-applications fragments
        /// built below.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_serverUriSetting.ToString());
            sb.Append(_svcNoSetting.ToString());
            sb.Append(_hintsSetting.ToString());
            sb.Append(GetParametersXml());
            sb.Append(GetHttpSvrUriXml());
            sb.Append(_carrierSetting.ToString());
            sb.Append(_sysClientSetting.ToString());

            return sb.ToString();
        }

        #region///////////////   获取xml部分     //////////////////
        private string GetHttpSvrUriXml()
        {
            StringBuilder sb = new StringBuilder();
            // Values are inserted with string.Format and no escaping. This relies on the address
            // getters returning the InnerXml text stored by the Init methods, which is already
            // escaped. The version written is HttpAppUriVerion, so it is 0 when UriGetTabInfo is
            // empty.
            sb.Append(string.Format("<http-applications version=\"{0}\">", this.HttpAppUriVerion));
            //portrait
            sb.Append(string.Format("<get-portrait>{0}</get-portrait>", this.PortraitSetting.UriDownloadPortrait));
            sb.Append(string.Format("<set-portrait>{0}</set-portrait>", this.PortraitSetting.UriSetPortrait));
            sb.Append(string.Format("<del-portrait>{0}</del-portrait>", this.PortraitSetting.UriDelPortrait));
            //file-share
            sb.Append(string.Format("<upload-share-content>{0}</upload-share-content>", this.FileShareSetting.BlockUploadUri));
            sb.Append(string.Format("<relay-upload-share-content>{0}</relay-upload-share-content>", this.FileShareSetting.RelayUploadUri));

            //msg-history
            sb.Append(string.Format("<query-msg-history>{0}</query-msg-history>", this.MsgHistorySetting.UriQueryMsgHistory));
            sb.Append(string.Format("<delete-msg-history>{0}</delete-msg-history>", this.MsgHistorySetting.UriDelMsgHistory));

            sb.Append(string.Format("<get-ad>{0}</get-ad>", this.ServerUriSetting.UriGetAD));
            sb.Append(string.Format("<set-personal-info>{0}</set-personal-info>", this.ServerUriSetting.UriInitProfile));
            sb.Append(string.Format("<get-personal-ext-info>{0}</get-personal-ext-info>", this.ServerUriSetting.UriGetPersonalExInfo));
            sb.Append(string.Format("<crbt-common-access>{0}</crbt-common-access>", this.ServerUriSetting.UriCrbtCommonAccess));
            sb.Append(string.Format("<set-tone-info>{0}</set-tone-info>", this.ServerUriSetting.UriSetToneInfo));
            sb.Append(string.Format("<get-tab-info>{0}</get-tab-info>", this.ServerUriSetting.UriGetTabInfo));

            //表情相关
            sb.Append(string.Format("<check-emotion-pic-url>{0}</check-emotion-pic-url>", _sysConversationSetting.UriCheckEmotion));
            sb.Append(string.Format("<set-emotion-pic-url>{0}</set-emotion-pic-url>", _sysConversationSetting.UriSetEmotion));
            sb.Append(string.Format("<get-emotion-pic-url>{0}</get-emotion-pic-url>", _sysConversationSetting.UriGetEmotion));

            sb.Append("</http-applications>");
            return sb.ToString();
        }

        private string GetParametersXml()
        {
            StringBuilder sb = new StringBuilder();
            // Numbers are written with default ToString formatting. If this text is fed to
            // InitParameters, every element except portrait-file-type,
            // forbidden-share-content-type and max-emotion-pic-rect is parsed back as an int, and
            // anything that does not parse becomes 0.
            sb.Append(string.Format("<parameters version=\"{0}\">", this.ParamsVerion));
            sb.Append(string.Format("<max-buddies>{0}</max-buddies>", this._buddyListSetting.MaxBuddyNum));
            sb.Append(string.Format("<max-blacklist>{0}</max-blacklist>", this._buddyListSetting.MaxBlackList));
            sb.Append(string.Format("<max-chat-buddies>{0}</max-chat-buddies>", this._buddyListSetting.MaxChatFriendNum));
            sb.Append(string.Format("<max-buddy-list>{0}</max-buddy-list>", this._buddyListSetting.MaxGroupNum));
            sb.Append(string.Format("<max-msg-length>{0}</max-msg-length>", this._sysSmsSetting.MaxMsgLenOnline));
            sb.Append(string.Format("<max-sms-length>{0}</max-sms-length>", this._sysSmsSetting.MaxMsgLenSmsOnline));
            sb.Append(string.Format("<max-msg-convert-sms>{0}</max-msg-convert-sms>", this._sysSmsSetting.MaxSmsNumPerMsg));
            sb.Append(string.Format("<max-sms-unicode>{0}</max-sms-unicode>", this._sysSmsSetting.MaxUnicodeSmsLen));
            sb.Append(string.Format("<batch-sms-max-receivers>{0}</batch-sms-max-receivers>", this._sysSmsSetting.MaxFriendsNumBatchSms));
            sb.Append(string.Format("<max-ivr-participants>{0}</max-ivr-participants>", this._ivrSetting.MaxNumForIVR));
            sb.Append(string.Format("<ivr-invite-timeout>{0}</ivr-invite-timeout>", this._ivrSetting.TimeoutForIVRInvite));
            // These two, together with max-emotion-pic-rect below, are the strings that
            // InitParameters keeps as raw InnerXml, so they are written without escaping.
            sb.Append(string.Format("<portrait-file-type>{0}</portrait-file-type>", this._portraitSetting.PortraitFileType));
            sb.Append(string.Format("<forbidden-share-content-type>{0}</forbidden-share-content-type>", this._fileShareSetting.ForbiddenShareContentType));
            sb.Append(string.Format("<max-share-content-size>{0}</max-share-content-size>", this._fileShareSetting.MaxShareContentSize));
            sb.Append(string.Format("<offline-max-share-content-size>{0}</offline-max-share-content-size>", this._fileShareSetting.MaxSizeWhenOffline));
            sb.Append(string.Format("<temp-group-max-share-content-size>{0}</temp-group-max-share-content-size>", this._fileShareSetting.MaxSizeWhenMultiConversation));

            //集群配置
            sb.Append(string.Format("<groupcategory-version>{0}</groupcategory-version>", this._groupMsgSetting.GroupCategoryVersion));
            sb.Append(string.Format("<max-superadmin-count>{0}</max-superadmin-count>", this._groupMsgSetting.MaxSuperadminCount));
            sb.Append(string.Format("<max-joingroup-count>{0}</max-joingroup-count>", this._groupMsgSetting.MaxJoingroupCount));
            sb.Append(string.Format("<max-groupadmin-count>{0}</max-groupadmin-count>", this._groupMsgSetting.MaxGroupadminCount));
            sb.Append(string.Format("<max-groupuser-count>{0}</max-groupuser-count>", this._groupMsgSetting.MaxGroupuserCount));
            sb.Append(string.Format("<max-joingroup-invite-count>{0}</max-joingroup-invite-count>", this._groupMsgSetting.MaxJoinGroupInviteCount));
            sb.Append(string.Format("<max-daily-sms-time>{0}</max-daily-sms-time>", this._groupMsgSetting.MaxDailySMSTime));
            sb.Append(string.Format("<max-month-sms-time>{0}</max-month-sms-time>", this._groupMsgSetting.MaxMonthSMSTime));
            sb.Append(string.Format("<searchgroup-pagesize>{0}</searchgroup-pagesize>", this._groupMsgSetting.SearchGroupPageSize));

            //表情相关
            sb.Append(string.Format("<max-emotion-pic-size>{0}</max-emotion-pic-size>", this._sysConversationSetting.MaxEmotionPicSize));
            sb.Append(string.Format("<max-emotion-pic-rect>{0}</max-emotion-pic-rect>", this._sysConversationSetting.MaxEmotionPicRect));
            sb.Append("</parameters>");
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// base.Clear empties the stored properties and _clientVersion is reset. _recordeMyLog and
        /// the sub-setting objects are kept as they are.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            this._clientVersion = string.Empty;
        }
        #endregion

    }
}
