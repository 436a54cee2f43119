/*
 * Models the signed-in user and drives its session: it owns the per-user managers, runs login on
 * its own thread through LoginFramework, keeps the SIPC registration and the SSI credential alive
 * through GlobalTimer, and clears data on logout, cancel or disconnect. The Status setter is the
 * hub: it raises events on every change and runs the side effects of the new state. Incoming N
 * requests are answered at once, registration notices are handled here, and other requests are
 * queued until Logon. Requests carry Sid and Domain, so the user's URI must be set before any
 * request is built. Separate locks guard login clearing, the connection swap, the login thread,
 * the SSI credential, server time and the pending requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Core;
using Imps.Client.Core.CustomEmotion;
using Imps.Client.Core.History;
using Imps.Client.Core.P2P;
using Imps.Client.Core.P2P.FileTransportor;
using Imps.Client.Resource;
using Imps.Client.Utils;
using Imps.Client.Utils.Cryptography;
using Imps.Common;
using Imps.Utils;
using StringTable = Imps.Client.Resource.StringTable;
using System.Diagnostics.CodeAnalysis;


namespace Imps.Client.Core
{
    /// <summary>
    /// Represents a user of the system and its informations。
    /// </summary>
    public class User
    {
        /// <summary>
        /// Subtracted from a server expiry, only when the expiry is larger than it, before
        /// ExpiredSeconds and ExpiredSecondsSsi compute their timer period.
        /// </summary>
        private const int KeepSigninOffset = 180;
        /// <summary>
        /// Summary and detail texts that CheckNetworkInterface raises as an ImpsError, together
        /// with code 2001, when a manual login finds no network.
        /// </summary>
        private const string NoNetworkErrorSummary = "网络不可用，错误码：10001800";

        private const string NoNetworkErrorDetial = "当前没有可用的网络连接，请检查您的网络。";

        /// <summary>
        /// Both the lazy sign-in in the SsiCredential getter and the SsiCredential setter take this
        /// lock, so the two never run at the same time.
        /// </summary>
        private object _syncObjSsiCredential = new object();
        /// <summary>
        /// Raw value of the ssic cookie. Empty means no credential is held, and the SsiCredential
        /// getter then signs in on demand.
        /// </summary>
        private string _ssiCredential;
        /// <summary>
        /// URL-encoded copy of _ssiCredential. The setter refreshes it, and SsicUrlEncoded rebuilds
        /// it lazily when it is empty.
        /// </summary>
        private string _ssicUrlEncoded;
        private int _expiredSecondsSsi;
        /// <summary>
        /// Login worker started by AsyncPreLogin; ClearPreLoginThread swaps it out under
        /// _syncObjPreLoginThread and aborts it.
        /// </summary>
        private Thread _threadPreLogin;
        /// <summary>
        /// Starts signalled. AsyncLogout resets it before the SIPC signout, DoAfterLogout sets it
        /// again, and AsyncLogout's six-second wait watches for that.
        /// </summary>
        private ManualResetEvent _evtExit = new ManualResetEvent(true);
        /// <summary>
        /// Filled during registration and emptied by ClearRegState. It is readonly, so Reg2Result
        /// always returns the same instance.
        /// </summary>
        private readonly Reg2Result _reg2Result = new Reg2Result();
        private UserProvisionStatus _provisionStatus = UserProvisionStatus.Unknown;
        private object _syncObjPreLoginThread = new object();
        private object _syncObjConnection = new object();
        private object _syncObjLogin = new object();
        /// <summary>
        /// Call-ID and CSeq of the registration dialog. Keep-alive and signout reuse the call id
        /// and pre-increment the CSeq. ClearRegState sets both to -1, which makes the next request
        /// built with them get a fresh call id.
        /// </summary>
        private long _regCallId;
        private int _regCSeq;
        private string _loginStep;
        private int _expiredSeconds;
        /// <summary>
        /// Written from UI, thread-pool and login threads. LoginStep and both DoLoginFailed
        /// overloads read it to stay silent after a cancel.
        /// </summary>
        private volatile bool _loginCancelled;
        private volatile bool _autoLogin;
        private ILoginListner _loginListner;
        private UserAccounts.AccountData _currentAccount;
        /// <summary>
        /// Keeps _password encrypted in memory; see EncodePassword and DecodePassword.
        /// </summary>
        private readonly RandomEncryptor _encryptor = new RandomEncryptor();

        public CheckDelegate PreLoginCheck;

        /// <summary>
        /// Holds the value produced by _encryptor, or the plain text when encryption threw. Read it
        /// only through Password.
        /// </summary>
        private string _password;
        /// <summary>
        /// Changing Sid through its setter loads that id's persisted data. Initialize,
        /// ClearUserAccountInfo and DoGetUri write this field directly and skip that load.
        /// </summary>
        private long _sid;
        private IicUri _uri;
        private ISipConnection _sipConnection;
        /// <summary>
        /// Created when Status enters Logon or OfflineLogon and disposed when it leaves the
        /// logged-on states. HistoryManager returns null outside them.
        /// </summary>
        private IHistoryManager _manager;
        /// <summary>
        /// Created lazily by TransportManager. The Status setter resets it to null outside the
        /// logged-on states.
        /// </summary>
        private ITransportManager _transportManager;
        /// <summary>
        /// Presence asked for by the last AsyncLogin; Clear resets it to Unknown.
        /// </summary>
        private MainPresence _initPresence;
        /// <summary>
        /// The SIPC signout clears this, except that a Standby signout keeps it when the latest
        /// account logs in automatically.
        /// </summary>
        internal UserLastPresence _lastPresence;
        private UserPresence _presence;
        private UserInfo _info;
        private Configuration _config;
        private BlackList _blackList;
        private ContactList _contactList;
        private PersonalGroupCollection _pGroups;
        private ConversationManager _convMgr;
        private PersonalGroupManager _pGroupMgr;
        private ICustomEmotionManager _ceManager;
        private ScheduleSmsManager _ssmsMgr;
        private IPersistentManager _mgrPersistent;
        private PermissionManager _mgrPermission;
        private IVRManager _mgrIvr;
        private AdManager _mgrAd;
        private PortraitHelper _portraitDownloader;
        private ScoreInfo _scoreInfo;
        private MobileMailInfo _mobileMailInfo;
        private readonly P2PManager _p2pManager;

        /// <summary>
        /// Server time base. _dtServerBase is the last value given to ServerTime, and
        /// _tickServerBase is the Environment.TickCount taken with it. MinValue means no server
        /// time is known yet.
        /// </summary>
        private static DateTime _dtServerBase = DateTime.MinValue;
        private static int _tickServerBase = 0;
        private static object _syncObjServerTime = new object();

        /// <summary>
        /// Builds every per-user component with a back-reference to this instance. _services must
        /// exist before InitExServices adds the built-in entries to it. This overload leaves
        /// PersistentManager null, so changing Sid, which calls PersistentManager.LoadById, fails
        /// until the public constructor has set it.
        /// </summary>
        internal User()
        {
            _status = UserAccountStatus.None;

            _loginStep = string.Empty;
            _config = new Configuration(this);
            _info = new UserInfo(this);
            _presence = new UserPresence(this);
            _blackList = new BlackList(this);
            _mgrPermission = new PermissionManager(this);
            _contactList = new ContactList(this);
            _pGroups = new PersonalGroupCollection(this);
            _mgrAd = new AdManager(this);
            _services = new Dictionary<string, ImpsService>();
            _portraitDownloader = new PortraitHelper(this);
            _scoreInfo = new ScoreInfo(this);
            _mobileMailInfo = new MobileMailInfo(this);
            InitExServices();

            _pGroupMgr = new PersonalGroupManager(this);
            // P2PManager is a shared instance, and InitP2PManager points its LocalUser at this
            // User. The most recently constructed User is therefore the one it refers to.
            _p2pManager = P2PManager.Instace;
            InitP2PManager();
        }

        void InitP2PManager()
        {
            _p2pManager.LocalUser = this;
        }

        /// <summary>
        /// 获取文件传输管理器。
        /// </summary>
        public P2PManager P2PManager
        {
            get
            {
                return _p2pManager;
            }
        }

        /// <summary>
        /// Creates a new instance of the User class.
        /// </summary>
        public User(IPersistentManager persistentManager)
            : this()
        {
            // The static UserAccounts is given the same manager before LoadFromLocal runs, so the
            // account list loads from the store this user uses.
            _mgrPersistent = persistentManager;

            UserAccounts.SetPersistentManager(_mgrPersistent);
            //auto login load list
            UserAccounts.LoadFromLocal();
        }

        /// <summary>
        /// 获取或设置服务器时间。
        /// </summary>
        public static DateTime ServerTime
        {
            get
            {
                // While no server base is known, the local clock is returned unchanged.
                if (_dtServerBase == DateTime.MinValue)
                {
                    return DateTime.Now;
                }
                // Adds the milliseconds elapsed since the base was set. Example: base 10:00:00 set
                // at tick 5,000,000, read at tick 5,002,500, gives 10:00:02.5. In the default
                // unchecked context the int subtraction stays correct across a TickCount wrap, as
                // long as less than about 24.8 days have passed.
                return _dtServerBase.AddMilliseconds(Environment.TickCount - _tickServerBase);
            }
            internal set
            {
                // Both fields change together under the lock, so two concurrent setters cannot
                // leave one call's date paired with the other call's tick count.
                lock (_syncObjServerTime)
                {
                    _dtServerBase = value;
                    _tickServerBase = Environment.TickCount;
                }
            }
        }


        #region 为了给UI解释缓存中的离线文件

        /// <summary>
        /// 获取名称、变量命名均苟且。
        /// </summary>
        public IHistoryManager HistoryManager
        {
            get
            {
                // The history manager exists only in Logon or OfflineLogon, because the Status
                // setter creates and disposes it, so null is returned in every other state.
                if (this.Status != UserAccountStatus.Logon && this.Status != UserAccountStatus.OfflineLogon)
                {
                    return null;
                }
                return _manager;
            }
        }
        #endregion


       #region 为了给UI解释缓存中的离线文件
        /// <summary>
        /// 获取名称、变量命名均苟且。
        /// </summary>
        public ITransportManager TransportManager
        {
            get
            {
                // Unlike HistoryManager, this needs a full Logon; OfflineLogon also returns null.
                if (this.Status != UserAccountStatus.Logon)
                {
                    return null;
                }
                // Created on first use. The Status setter drops it when the user leaves the
                // logged-on states, so the next Logon gets a new instance from
                // DbTransportManger.GetInstance.
                if (_transportManager == null)
                {
                    _transportManager = DbTransportManger.GetInstance(this);
                }
                return _transportManager;
            }
        }
        #endregion

        /// <summary>
        /// 初始化，并设置登录类型、ID 和密码。
        /// </summary>
        /// <param name="id">登录 ID，为手机号或飞信号。</param>
        /// <param name="password"></param>
        public void Initialize(long id, string password)
        {
            // Starts from a fully cleared object. Clear() runs with status None, so cached
            // Configuration is cleared as well.
            this.Clear();
            // A placeholder URI keeps Domain from failing on a null _uri before the real URI is
            // fetched.
            _uri = new IicUri(string.Empty);
            Configuration.ClearSysCfg();
            Configuration.ClearImpsUserCfg();
            // If a credential is held, the setter drops it and sets ExpiredSecondsSsi to 0, which
            // unregisters the SSI keep-alive.
            SsiCredential = string.Empty;
            // A mobile number leaves Sid at 0, so SSI sign-in and the system configuration request
            // identify the user by MobileNo. Any other id is taken as the sid, and setting Sid
            // loads the persisted data for it.
            if (ImpsHelper.IsSelmelinMobileNo(id))
            {
                _sid = 0;
                _info.MobileNo = id.ToString();
            }
            else
            {
                Sid = id;
                _info.MobileNo = string.Empty;
            }
            // Stored encrypted through the Password setter.
            this.Password = password;
            Status = UserAccountStatus.Initialized;
        }

        /// <summary>
        /// Called when Status becomes Logoff. It writes the fields directly, so no persisted data
        /// is loaded for sid 0.
        /// </summary>
        private void ClearUserAccountInfo()
        {
            _sid = 0;
            _password = string.Empty;
        }

        /// <summary>
        /// 清理该对象中的所有数据。
        /// </summary>
        internal void Clear()
        {
            Clear(UserAccountStatus.None);
        }

        /// <summary>
        /// 清理该对象中的所有数据。同时记录用户的状态。
        /// </summary>
        internal void Clear(UserAccountStatus status)
        {
            // Serialises all Clear calls. The Status setter calls Clear for Logoff, Disconnected
            // and None, so a Clear can start on any thread that changes Status.
            lock (_syncObjLogin)
            {
                ClientLogger.WriteGeneral("开始执行清理操作");
                // Resets registration state, queued requests and contacts before the wider
                // clearing below.
                ClearPerLogin();
                _loginCancelled = false;
                _initPresence = MainPresence.Unknown;

                _loginStep = string.Empty;
                // Setting both expiries to 0 unregisters the SIPC and SSI keep-alive timers.
                ExpiredSeconds = 0;
                ExpiredSecondsSsi = 0;
                PersonalInfo.Clear();
                ContactList.Clear();
                ConversationManager.Clear();
                PersonalGroupManager.Clear();

                // The custom emotion manager is disposed and dropped; CustomEmotionManager builds
                // a new one on the next access.
                if (_ceManager != null)
                {
                    _ceManager.Dispose();
                    _ceManager = null;
                }

                Presence.Clear();

                _mgrPermission.Clear();
                _blackList.Clear();
                _mobileMailInfo.Clear();
                _scoreInfo.Clear();

                // Exists only if ScheduleSmsMgr was read before. It is emptied but kept.
                if (_ssmsMgr != null)
                {
                    _ssmsMgr.Clear();
                }

                //由于离线功能会使用下一次登录上次缓存数据，所以，只有Diconnect时才忽略清除缓存
                if (status != UserAccountStatus.Disconnected)
                {
                    Configuration.Clear();
                }

                _provisionStatus = UserProvisionStatus.Unknown;
                _serviceVersion = string.Empty;
            }
        }

        /// <summary>
        /// 获取或设置当前登录用户的开通状况
        /// </summary>
        public UserProvisionStatus ProvisionStatus
        {
            get
            {
                return _provisionStatus;
            }
            internal set
            {
                _provisionStatus = value;
            }
        }

        /// <summary>
        /// 获取本地持久化对象管理器。
        /// </summary>
        public IPersistentManager PersistentManager
        {
            get
            {
                return _mgrPersistent;
            }
        }

        public PortraitHelper PortraitDownloader
        {
            get { return _portraitDownloader; }
        }

        /// <summary>
        /// 获取广告管理器
        /// </summary>
        public AdManager AdManager
        {
            get { return _mgrAd; }
        }

        /// <summary>
        /// 获取定时短信管理器
        /// </summary>
        public ScheduleSmsManager ScheduleSmsMgr
        {
            get
            {
                // Created on first access and filled from local storage at once. Later Clear calls
                // empty it without discarding it.
                if (_ssmsMgr == null)
                {
                    _ssmsMgr = new ScheduleSmsManager(this);
                    _ssmsMgr.LoadFromLocal();
                }

                return _ssmsMgr;
            }
        }

        /// <summary>
        /// 获取导航地址
        /// </summary>
        public string NavigateUrl
        {
            get
            {
                return FixedClientSetting.Instance.NavigatorServerUri;
            }
        }

        /// <summary>
        /// 获取初始化在线状态
        /// </summary>
        public MainPresence InitPresence
        {
            get
            {
                return _initPresence;
            }
        }

        /// <summary>
        /// 获取或设置用户短 URI，包括 sid 和 domian 。
        /// </summary>
        public IicUri Uri
        {
            get
            {
                return _uri;
            }
            set
            {
                _uri = value;
                // Sid follows the URI, and a changed Sid loads that id's persisted data. A null
                // URI resets Sid to 0.
                if (value != null)
                {
                    Sid = _uri.Sid;
                }
                else
                {
                    Sid = 0;
                }
            }
        }

        /// <summary>
        /// 获取当前用户的域名，已被弃用，仅用于保存，用户的域名。
        /// </summary>
        public string Domain
        {
            get
            {
                // Throws NullReferenceException when _uri is null, for example after Uri was set
                // to null. Initialize always leaves a placeholder in place.
                return _uri.Domain;
            }
        }

        /// <summary>
        /// 获取当前用户的 sid。
        /// </summary>
        public long Sid
        {
            get
            {
                return _sid;
            }

            internal set
            {
                // An equal value returns early, so persisted data is loaded only when the id
                // actually changes.
                if (_sid == value) return;
                _sid = value;
                // Requires PersistentManager; the internal constructor alone leaves it null.
                this.PersistentManager.LoadById(_sid);
            }
        }

        private void EncodePassword(string password)
        {
            try
            {
                // If RandomEncryptor throws, the password is kept as plain text instead.
                // DecodePassword returns the stored text unchanged whenever decryption throws.
                _password = _encryptor.Encrypt(password);
            }
            catch
            {
                _password = password;
            }
        }

        private string DecodePassword()
        {
            try
            {
                // Mirror of EncodePassword: a decryption failure yields the stored value as it is.
                return _encryptor.Decrypt(_password);
            }
            catch
            {
                return _password;
            }
        }

        /// <summary>
        /// 获取或设置当前用户密码。
        /// </summary>
        public string Password
        {
            get
            {
                return DecodePassword();
            }
            set
            {
                EncodePassword(value);
            }
        }

        /// <summary>
        /// 获取个人信息。
        /// </summary>
        public UserInfo PersonalInfo
        {
            get
            {
                return _info;
            }
        }

        /// <summary>
        /// 获取当前用户的在线状态图标，未登录时为离线图标。
        /// </summary>
        public AmigoImage PresenceIcon
        {
            get
            {
                // Outside Logon, including OfflineLogon, the shared offline icon is shown instead
                // of the presence icon.
                if (Status != UserAccountStatus.Logon)
                {
                    return ImpsPresenceIconsEx.Instance.Offline;
                }

                return this.Presence.Icon;
            }
        }

        public UserPresence Presence
        {
            get
            {
                return _presence;
            }
        }

        /// <summary>
        /// 私有。用户积分
        /// </summary>
        public ScoreInfo ScoreInfo
        {
            get
            {
                return _scoreInfo;
            }
        }

        /// <summary>
        /// 私有。用户飞聊信息
        /// </summary>
        public MobileMailInfo MobileMailInfo
        {
            get
            {
                return _mobileMailInfo;
            }
        }

        /// <summary>
        /// 获取当前用户的昵称。
        /// </summary>
        public string Nickname
        {
            get
            {
                // Returns empty text, never null, when the info object or its nickname is missing.
                if (_info == null || _info.Nickname == null)
                {
                    return string.Empty;
                }
                return _info.Nickname.Value;
            }
        }

        /// <summary>
        /// 获取联系人列表。
        /// </summary>
        public ContactList ContactList
        {
            get
            {
                return _contactList;
            }
        }

        /// <summary>
        /// 获取个人群集合。
        /// </summary>
        public PersonalGroupCollection PersonalGroups
        {
            get
            {
                return _pGroups;
            }
        }

        /// <summary>
        /// 获取与用户相关的配置信息。
        /// </summary>
        public Configuration Configuration
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// 获取用户的黑名单。
        /// </summary>
        public BlackList BlackList
        {
            get
            {
                return _blackList;
            }
        }

        /// <summary>
        /// 获取全局权限集合
        /// </summary>
        public Imps.Common.PermissionDict GlobalPermission
        {
            get
            {
                return _mgrPermission.UserGlobalPermission;
            }
        }

        /// <summary>
        /// 私有，获取当前用户的手机号码。
        /// </summary>
        public string MobileNo
        {
            get
            {
                return this.PersonalInfo.MobileNo;
            }
        }

        /// <summary>
        /// 获取用户的的会话管理器。
        /// </summary>
        public ConversationManager ConversationManager
        {
            get
            {
                // Created lazily. Clear empties it but keeps the instance.
                if (_convMgr == null)
                {
                    _convMgr = new ConversationManager(this);
                }
                return _convMgr;
            }
        }

        /// <summary>
        /// 获取个人群管理器。
        /// </summary>
        public PersonalGroupManager PersonalGroupManager
        {
            get
            {
                return _pGroupMgr;
            }
        }

        /// <summary>
        /// 获得自定义表情管理器
        /// </summary>
        public ICustomEmotionManager CustomEmotionManager
        {
            get
            {
                // Built again on the next access after Clear has disposed the previous manager.
                if (_ceManager == null)
                {
                    _ceManager = new CustomEmotionManager(this);
                }
                return _ceManager;
            }
        }

        public IVRManager IVRManager
        {
            get
            {
                if (_mgrIvr == null)
                {
                    _mgrIvr = new IVRManager(this);
                }

                return _mgrIvr;
            }
        }

        /// <summary>
        /// 获取用户权限管理器。
        /// </summary>
        public PermissionManager PermissionManager
        {
            get
            {
                return _mgrPermission;
            }
        }

        /// <summary>
        /// 获取与用户相关的 SIP 连接。
        /// </summary>
        public ISipConnection SipConnection
        {
            get
            {
                return _sipConnection;
            }

            internal set
            {
                // The swap runs under _syncObjConnection, so two threads cannot both close the old
                // connection or hook the handlers twice.
                lock (_syncObjConnection)
                {
                    // Handlers are detached before Close, so events the old connection raises
                    // while closing no longer reach this object. Failures of Close or Dispose are
                    // ignored.
                    if (_sipConnection != null)
                    {
                        _sipConnection.ConnectFailed -= SipConnection_ConnectFailed;
                        _sipConnection.SendFailed -= SipConnection_SendFailed;
                        _sipConnection.RequestReceived -= SipConnection_RequestReceived;
                        _sipConnection.StateChanged -= SipConnection_StateChanged;
                        try
                        {
                            _sipConnection.Close();
                            _sipConnection.Dispose();
                        }
                        catch
                        { }
                        _sipConnection = null;
                    }
                    // Assigning null therefore just closes and forgets the current connection.
                    // AsyncLogin, DoCancelLogin and DoAfterLogout use it that way.
                    _sipConnection = value;
                    if (_sipConnection != null)
                    {
                        _sipConnection.ConnectFailed += SipConnection_ConnectFailed;
                        _sipConnection.SendFailed += SipConnection_SendFailed;
                        _sipConnection.RequestReceived += SipConnection_RequestReceived;
                        _sipConnection.StateChanged += SipConnection_StateChanged;
                    }
                }
            }
        }

        bool _beenSubscribed;
        internal bool BeenSubscribedPresence
        {
            get
            {
                // Reports true when either of the two subscription flags is set.
                if (_subscribePresenceOK)
                {
                    return true;
                }
                return _beenSubscribed;
            }
            set { _beenSubscribed = value; }
        }

        bool _subscribePresenceOK;
        internal bool SubscribePresenceOK
        {
            get
            {
                // BeenSubscribedPresence is true whenever _subscribePresenceOK is, so this getter
                // returns the _subscribePresenceOK flag.
                if (!this.BeenSubscribedPresence)
                {
                    return false;
                }
                return _subscribePresenceOK;
            }
            set { _subscribePresenceOK = value; }
        }

        internal long RegCallId
        {
            get
            {
                return _regCallId;
            }
            set
            {
                _regCallId = value;
            }
        }

        internal int RegCSeq
        {
            get
            {
                return _regCSeq;
            }
            set
            {
                _regCSeq = value;
            }
        }

        /// <summary>
        /// 获取或设置登录侦听器
        /// </summary>
        public ILoginListner LoginListner
        {
            get
            {
                return _loginListner;
            }
            internal set
            {
                _loginListner = value;
            }
        }

        /// <summary>
        /// 获取或设置登录账户对象
        /// </summary>
        public UserAccounts.AccountData CurrentAccount
        {
            get
            {
                return _currentAccount;
            }
            set
            {
                _currentAccount = value;
            }
        }

        /// <summary>
        /// 收到非通知类 Sip 请求时触发。
        /// </summary>
        internal event EventHandler<SipRequestReceivedEventArgs> SipRequestReceived;

        /// <summary>
        /// 获取或设置 Sip 保持登录超时。
        /// </summary>
        public int ExpiredSeconds
        {
            get
            {
                return _expiredSeconds;
            }
            set
            {
                // An unchanged value returns early and leaves the current timer registration as it
                // is.
                if (_expiredSeconds == value) return;
                _expiredSeconds = value;

                // Zero or less unregisters the keep-alive handler. Clear, ClearBeforeLogout and
                // several Status transitions pass 0 to stop it.
                if (_expiredSeconds <= 0)
                {
                    GlobalTimer.Unregister(KeepLogonTimer_Tick);
                    return;
                }

                // The period passed to GlobalTimer is the expiry minus KeepSigninOffset when the
                // expiry is above it, times 10. Example: 600 becomes 420 and then 4200, while 120
                // stays 120 and becomes 1200.
                int ms = _expiredSeconds;
                if (ms > KeepSigninOffset)
                {
                    ms -= KeepSigninOffset;
                }
                ms *= 10;

                GlobalTimer.Register(KeepLogonTimer_Tick, ms, TimerHandlerPriority.Highest);
            }
        }

        /// <summary>
        /// Sip消息通知，系统自动准备好回复消息。
        /// </summary>
        internal event EventHandler<SipRequestReceivedEventArgs> SipNotifyReceived;

        /// <summary>
        /// 获取或设置登录到何处的操作。
        /// </summary>
        public string LoginStep
        {
            get
            {
                // A cancelled login reports no step.
                if (LoginCancelled)
                {
                    return String.Empty;
                }
                return _loginStep;
            }
            internal set
            {
                string sValue = value;

                //为了保护登陆状态隐私，屏蔽部分状态信息
                if (sValue == StringTable.User.StepLogonSsi ||
                    sValue == StringTable.User.StepLogonSipc ||
                    sValue == StringTable.User.StepLoadSysCfg ||
                    sValue == StringTable.User.StepGetUri ||
                    sValue == StringTable.User.StepConnectToSipc ||
                    sValue == StringTable.User.StepRetreiveUserInfo)
                    sValue = StringTable.User.StepSigning;

                // Raised on the UI thread for every assignment, even when the text does not
                // change.
                _loginStep = sValue;
                FuncDispatcher.InvokeEventHandlerInUiThread(this, this.LoginStepChanged, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 登录过程中，触发此事件。
        /// </summary>
        public event EventHandler LoginStepChanged;

		public void ClearRegState()
		{
            // -1 makes InnerCreateSipcRequest allocate a new call id if a request is built before
            // login sets a real one. Requests queued for Logon are dropped as well.
            _regCallId = -1;
            _regCSeq = -1;
            _reg2Result.Clear();
            lock (_syncObjPendingSipRequestReceived)
            {
                _pendingSipRequestReceived = null;
            }
        }

        /// <summary>
        /// Runs on every move to Loginning, Disconnected or None and inside Clear. It also resets
        /// the cancelled flag, so each new login starts uncancelled.
        /// </summary>
        private void ClearPerLogin()
        {
            this.ClearRegState();
            _loginCancelled = false;
            ContactList.Clear();
        }

        /// <summary>
        /// 异步登录，登录结果通过 Status 事件和 ImpsError 事件回调。
        /// </summary>
        /// <param name="presence"></param>
        /// <param name="auto"></param>
        public void AsyncLogin(MainPresence presence, bool auto)
        {
            // Stored before the network check, so InitPresence holds the requested presence even
            // when the check stops the login.
            _initPresence = presence;
            this.AutoLogin = auto;

            // 当多方登录时，判断用户是否为网厅离线访问，只有分享用户才限制
            if (presence != MainPresence.OfflineLogin)
            {
                //判断获取网络状态，如果没有网络返回
                if (!CheckNetworkInterface(auto)) return;
            }

            // With no connection, a fresh login thread starts. With a connection, an auto-login
            // keeps it and restarts the login thread with true as its state. A manual login drops
            // the connection through the setter and calls itself again; that call repeats the
            // network check and then takes the no-connection branch.
            ISipConnection conn = this.SipConnection;
            if (conn == null)
            {
                ClientLogger.WriteLogin(String.Format("开始登录： Auto={0}", auto), 0, string.Empty, 0);
                Status = UserAccountStatus.Loginning;
                AsyncPreLogin();
            }
            else
            {
                if (auto)
                {
                    Status = UserAccountStatus.Loginning;
                    AsyncPreLogin(true);
                }
                else
                {
                    this.SipConnection = null;//使现登录用户先退出
                    AsyncLogin(presence, auto);
                }
            }
        }

        /// <summary>
        /// Last step shared by normal signout, timeout, registration notices and failures. It
        /// closes the connection, moves to Logoff, which clears the account and all data, forces a
        /// collection, and always signals _evtExit so a waiting AsyncLogout returns.
        /// </summary>
        private void DoAfterLogout(SignoutMode mode)
        {
            try
            {
                SipConnection = null;
                Status = UserAccountStatus.Logoff;
                GC.Collect();
            }
            finally
            {
                _evtExit.Set();
            }
        }

        /// <summary>
        /// 获取或设置是否重新登录
        /// </summary>
        internal bool IsRetryPreLoggin
        {
            // Read by SipConnection_StateChanged: while this is set, a drop during Loginning moves
            // the user to WaitReconnect.
            get { return _isRetryPreLoggin; }
            set { _isRetryPreLoggin = value; }
        }
        
        private bool _isRetryPreLoggin;

		private void SipConnection_StateChanged(object sender, StateChangedEventArgs e)
		{
            // Events are ignored once the connection has been cleared.
            ISipConnection conn = this.SipConnection;
            if (conn == null) return;
            ConnectionState newState = e.NewState;
            UserAccountStatus us = this.Status;
            try
            {
                switch (newState)
                {
                    case ConnectionState.Disconnected:
                    case ConnectionState.Disconnecting:
                        // Only a full Disconnected during Loginning with retry enabled becomes
                        // WaitReconnect. Disconnecting in that case falls through and changes
                        // nothing, because the user is not Logon.
                        if (newState == ConnectionState.Disconnected &&
                            us == UserAccountStatus.Loginning && IsRetryPreLoggin)
                        {
                            Status = UserAccountStatus.WaitReconnect;
                            return;
                        }
                        // A drop while Logon becomes Disconnected, whose Status handler keeps
                        // cached Configuration. The SSI credential is discarded, so its next use
                        // signs in again.
                        if (us == UserAccountStatus.Logon)
                        {
                            Status = UserAccountStatus.Disconnected;
                            this.ClearSsiCredential();
                        }
                        break;
                    case ConnectionState.Connected:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }
            finally
            {
                // Runs in finally, so the transition is logged even after the early return and
                // after a caught exception.
                ClientLogger.WriteLogin(
                    "连接状态改变", 0, string.Format(
                    "Connection state: {0} -> {1}; User status: {2} -> {3}",
                    e.OldState, e.NewState, us, Status), 0);
            }

		}

        /// <summary>
        /// Does nothing once logged on. Otherwise the real cancel runs on the thread pool with the
        /// target status, and the cancelled flag is raised right after queuing, so LoginStep and
        /// the failure paths go quiet before the worker starts.
        /// </summary>
        private void AsyncCancelLogin(UserAccountStatus userStatus)
        {
            if (Status != UserAccountStatus.Logon)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoCancelLogin), userStatus);
                _loginCancelled = true;
            }
        }


		/// <summary>
		/// 异步取消登录。
		/// </summary>
		public void AsyncCancelLogin()
		{
			AsyncCancelLogin(UserAccountStatus.None);
        }
        
        private void DoCancelLogin(object state, UserAccountStatus status, bool resetSipConnection)
        {
            // Cancels by dropping the connection, clearing the step text for manual logins only,
            // killing the login thread and finally setting the requested status.
            _loginCancelled = true;
            this.SipConnection = null; //使用直属语句，使断开的状态在WaitReconnect之前发生

            if (!AutoLogin)
            {
                LoginStep = string.Empty;
            }
            ClearPreLoginThread();

            Status = status;
        }
        void DoCancelLogin(object state)
        {
            // A boxed UserAccountStatus is used as the target status; any other state object means
            // None.
            if (state is UserAccountStatus)
            {
                DoCancelLogin(state, (UserAccountStatus)state, true);
            }
            else
            {
                DoCancelLogin(state, UserAccountStatus.None, true);
            }

        }
        private void InnerBuildRegRequestBody(XmlWriter writer, object context)
        {
            // Writes the device, capability and event-subscription elements of a registration
            // body. An oem-tag element is added only when OemSetting has a tag. The signature
            // matches the XmlHelper writer callback.
            writer.WriteStartElement("device");
            writer.WriteAttributeString("type", "PC");
            writer.WriteAttributeString("version", Configuration.UserSetting.CustomerCfgVersion.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("caps");
            writer.WriteAttributeString("value",
                "simple-im;im-session;temp-group");

            writer.WriteEndElement();
            writer.WriteStartElement("events");
            writer.WriteAttributeString("value",
                "contact;permission;system-message");

            writer.WriteEndElement();
            string strOem = OemSetting.Instance.OemTag;
            if (!string.IsNullOrEmpty(strOem))
            {
                writer.WriteStartElement("oem-tag");
                writer.WriteAttributeString("value", strOem);
                writer.WriteEndElement();
            }
        }

		/// <summary>
		/// 异步退出。
		/// </summary>
		public void AsyncLogout()
		{
            AsyncLogout(SignoutMode.Normal);
        }
        public void AsyncLogout(SignoutMode mode)
        {
            AsyncLogout(mode, null);
        }


        /// <summary>
        /// 为解决注销时的点击闭合问题：每次注销时，置空心跳检测时间
        /// 增加注销操作的容错性。在用户退出时清空超时时间
        /// </summary>
        private void ClearBeforeLogout()
        {
            ExpiredSeconds = 0;
            ExpiredSecondsSsi = 0;
        }

		/// <summary>
		/// 异步退出。退出成功后设置指定的 EventWaitHandle 对象。
		/// </summary>
		public void AsyncLogout(SignoutMode mode, AutoResetEvent are)
		{
			try
			{
				// Reads the field once, so the switch works on one snapshot even if another thread
				// changes Status meanwhile.
				UserAccountStatus us = _status;

                ClientLogger.WriteLogin("准备退出登录……", 0, string.Format("UserStatus={0}", us), 0);

                // Both keep-alive timers are stopped first, whatever the state.
                ClearBeforeLogout();

				switch (us)
				{
					// Before Logon, and after a disconnect, logging out means cancelling the
					// login, which ends in status None; Logouting is never entered.
					case UserAccountStatus.Initialized:
					case UserAccountStatus.Loginning:
					case UserAccountStatus.Disconnected:
						AsyncCancelLogin();
						break;
					// No SIPC signout is sent here. The status passes through Logouting, and
					// DoAfterLogout ends the session locally after a one-second pause; are is set
					// only if no exception occurred first.
					case UserAccountStatus.OfflineLogon:
						{
							try
							{
								Status = UserAccountStatus.Logouting;
								Thread.Sleep(1000);
								DoAfterLogout(SignoutMode.Normal);
								if (are != null)
									are.Set();
							}
							catch (Exception ex)
							{
                                Trace.WriteLine(ex);
							}

							DoAfterLogout(SignoutMode.Normal);
						}
						break;
					case UserAccountStatus.Logon:
						// Logouting is entered first; its Status handler saves configuration,
						// clears presence and kills the login thread. The SSI credential is then
						// dropped and the exit event reset before the SIPC signout, so the
						// signout's completion can signal it.
						Status = UserAccountStatus.Logouting;
                        AsyncSsiSignout();
						_evtExit.Reset();

						try
						{
                            AsyncSipcSignout(mode); 
						}
						catch (Exception)
						{
                            // A failure while building or sending the signout signals the event
                            // here, so the wait below ends at once.
                            _evtExit.Set(); 
						}
						finally
						{
							// Waits up to 6 s for DoAfterLogout from the signout callbacks and
							// runs it here on timeout, so the logout always completes. The
							// caller's AutoResetEvent is set in either case.
							bool bRet = _evtExit.WaitOne(6 * 1000, true);
							ClientLogger.WriteLogin("等待退出Event……", 0, string.Format("Result={0}", bRet), 1);
							if (!bRet)
							{
								DoAfterLogout(mode);
							}
							try
							{
								if (are != null)
									are.Set();
							}
							catch (Exception) { }
						}
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				// Any other failure is logged and the session is still ended locally.
				ClientLogger.WriteBizOperation("注销出错", ex.ToString(), 20);
				DoAfterLogout(SignoutMode.Normal);
			}
        }

        private void AsyncSipcSignout(SignoutMode mode)
        {
            // One shared operation with its errors marked handled carries the logout work queued
            // by configuration, conversations, groups and contacts, before the unregister request
            // itself.
            AsyncBizOperation op = new AsyncBizOperation();
            op.IsImpsErrorHandled = true;

            ClientLogger.WriteLogin("保存用户配置到server", 0, string.Empty, 1);
            Configuration.CommitChanges(op);


            ClientLogger.WriteLogin("会话管理器进行注销处理……", 0, string.Empty, 1);
            this.ConversationManager.AsyncDoLogout(op);
            ClientLogger.WriteLogin("群管理器进行注销处理……", 0, string.Empty, 1);
            PersonalGroupManager.AsyncDoLogout(op);
            ClientLogger.WriteLogin("联系人列表进行注销处理……", 0, string.Empty, 1);
            ContactList.AsyncDoLogout(op);

            ClientLogger.WriteLogin("发送注销命令", 0, string.Empty, 1);
            // Reuses the registration call id with the next CSeq; an Expires value of 0 ends the
            // registration, as in SIP.
            SipRequest req = CreateSipRequest("R",
                _regCallId, ++_regCSeq);
            req.Message.AddHeader(new SipcExpiresHeader(0));
            // Standby keeps _lastPresence when the latest account logs in automatically, and every
            // other mode clears it. Both finish through DoAfterLogout: at once if sending fails,
            // or after a 500 ms pause once the request is sent.
            if (mode == SignoutMode.Standby)
            {
                if (!UserAccounts.LatestAccountAutoLogin)
                    this._lastPresence = null;
                req.SendMessageFailed += delegate
                {
                    DoAfterLogout(SignoutMode.Standby);
                };

                req.Sent += delegate
                {
                    Thread.Sleep(500);
                    DoAfterLogout(SignoutMode.Standby);
                };
            }
            else
            {
                this._lastPresence = null;
                req.SendMessageFailed += delegate
                {
                    DoAfterLogout(SignoutMode.Normal);
                };

                req.Sent += delegate
                {
                    Thread.Sleep(500);
                    DoAfterLogout(SignoutMode.Normal);
                };
            }
            SendSipMessage(req);
        }


        private void AsyncSipcKeepLogon()
        {
            // Refreshes the registration in the same dialog with up to 5 retries.
            SipRequest req = CreateSipRequest("R",
                _regCallId, ++_regCSeq);
            req.RetryTimes = 5;
            req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {

                if (e.Response.IsOK)
                {
                    // Feeding the returned Expires back into ExpiredSeconds re-registers the timer
                    // only if the value changed. Other responses are only logged.
                    ExpiredSeconds = e.Response.Message.Expires.Seconds;
                }
                else
                {
                    LogHelper.LogReceivedSipMessage(e.Response);
                }
            };
            ClientLogger.WriteLoginSuccessed("发送保持登录：\r\n" + req.Message.ToString(), 1);
            SendSipMessage(req);
        }

        internal static void TryCallReceiveMessageOnOp(AsyncBizOperation op)
        {
            // A null operation or receiver is a no-op.
            if (op == null || op.MultiMessageReceiver == null)
            {
                return;
            }
            op.MultiMessageReceiver.ReceiveMessage();
        }

        #region 用户状态

        /// <summary>
        /// 获取当前用户状态。当用户登录状态发生变化时触发 UserStatusChanged 事件。
        /// </summary>
        public UserAccountStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Setting the current value does nothing, so no events fire and no side effects
                // run.
                if (_status == value) return;
                UserAccountStatus old = _status;
                _status = value;

                ClientLogger.WriteGeneral("用户状态改变", string.Format("{0} -> {1}", old, value));

                UserSatusChangedEventArgs e = new UserSatusChangedEventArgs(old, value);

                // Each real change is raised first through FuncDispatcher.OnEventHandler as
                // RealtimeStatusChanged, then on the UI thread as StatusChanged, and only after
                // that are the state's side effects run.
                FuncDispatcher.OnEventHandler(this, this.RealtimeStatusChanged, e);

                FuncDispatcher.InvokeEventHandlerInUiThread(this, this.StatusChanged, e);

                switch (_status)
                {
                    // Entering a logged-on state opens the per-sid database and a new history
                    // manager, saves configuration and releases the SIP requests queued while
                    // logging in.
                    case UserAccountStatus.Logon:
                    case UserAccountStatus.OfflineLogon:
                        DbHelper.Instance.InitializeDatabase(Sid.ToString());
                        _manager = new DbHistoryManager(this);
                        this.Configuration.SaveAll();

                        InnerFireAllPendingSipRequestReceived();
                        break;
                    // Each login attempt starts from clean registration state with the SIPC
                    // keep-alive stopped.
                    case UserAccountStatus.Loginning:
                        ClearPerLogin();
                        ExpiredSeconds = 0;
                        break;
                    case UserAccountStatus.Logouting:
                        this.Configuration.SaveAll();
                        _presence.Clear();

                        ExpiredSeconds = 0;
                        // Failures while aborting the login thread are ignored, so the logout
                        // continues.
                        try
                        {
                            ClearPreLoginThread();
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    // ClearUserAccountInfo forgets sid and password, then Clear() wipes
                    // everything, including cached Configuration.
                    case UserAccountStatus.Logoff:
                        ClearUserAccountInfo();
                        Clear();
                        break;
                    // Configuration is saved first, and Clear(Disconnected) keeps the cached copy,
                    // unlike Logoff.
                    case UserAccountStatus.Disconnected:
                        ClearPerLogin();
                        Configuration.SaveAll();
                        Clear(_status);

                        ExpiredSeconds = 0;
                        break;
                    case UserAccountStatus.None:
                        ClearPerLogin();
                        Clear(_status);
                        ExpiredSeconds = 0;
                        break;
                    default:
                        break;
                }

                // Outside Logon, Loginning and OfflineLogon, the database, the history manager and
                // the transport manager are released.
                if (_status != UserAccountStatus.Logon && _status != UserAccountStatus.Loginning
                    && _status != UserAccountStatus.OfflineLogon)
                {
                    DbHelper.Instance.Dispose();
                    if (_manager != null)
                    {
                        _manager.Dispose();
                        _manager = null;
                    }
                    _transportManager = null;
                }

                // Step text survives only in Loginning, Initialized and WaitReconnect.
                if (_status != UserAccountStatus.Loginning && _status != UserAccountStatus.Initialized
                    && _status != UserAccountStatus.WaitReconnect)
                {
                    LoginStep = string.Empty;
                }
            }
        }

        /// <summary>
        /// Read from several threads without a lock.
        /// </summary>
        volatile UserAccountStatus _status;

        internal event EventHandler<UserSatusChangedEventArgs> RealtimeStatusChanged;

        /// <summary>
        /// 当用户登录状态发生变化后触发。
        /// </summary> 
        public event EventHandler<UserSatusChangedEventArgs> StatusChanged;

        #endregion

        #region 接收通知请求

        private bool HandleReceiveRequest(SipRequest req)
        {
            // Returns true only for registration events, after handling them here. Every other
            // request, including one without an Event header, is left to the caller.
            SipcEventHeader eHdr = req.Message.Event;

            if (eHdr != null)
            {
                switch (eHdr.Value)
                {
                    case "registration":
                        HandleRegistrationNotify(req);
                        break;
                    default:
                        return false;

                }
                return true;
            }
            return false;
        }

        private void HandleRegistrationNotify(SipRequest req)
        {
            // Malformed XML throws, and SipConnection_RequestReceived catches and logs the
            // exception.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(req.Message.Body);

            XmlNode eventNode = doc.DocumentElement.SelectSingleNode("event");

            if (eventNode != null)
            {
                string t = eventNode.ReadXmlAttributeString("type");
                string txt = null;

                //被踢下线推送
                if (t == "deregistered")
                {
                    txt = StringTable.User.MsgDeregistered;
                }
                else if (t == "unsubscribed")
                {
                    //解除订制
                    txt = StringTable.User.MsgUnsubscribed;
                    // Removes the data persisted for this sid, so nothing of it remains locally.
                    PersistentManager.DelById(Sid.ToString());
                }

                if (txt != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, RegistrationNotifyReceived, new ImpsNotifyEventArgs(txt));
                    Status = UserAccountStatus.Logouting;
                    DoAfterLogout(SignoutMode.Normal);
                }
            }
        }

        /// <summary>
        /// 收到服务通知。
        /// </summary>
        public event EventHandler<ImpsNotifyEventArgs> RegistrationNotifyReceived;

        private void KeepLogonTimer_Tick(object sender, EventArgs e)
        {
            // Ticks outside Logon are ignored, so a timer still registered after a drop sends
            // nothing.
            if (Status != UserAccountStatus.Logon)
            {
                return;
            }
            AsyncSipcKeepLogon();
        }
        #endregion

		#region 错误处理
		/// <summary>
		/// 异步修改密码。
		/// </summary>
		/// <returns></returns>
        public bool AsyncChangePassword(string oldPassword, string newPassword, AsyncBizOperation op)
        {
            // The old password is checked locally against the stored salted hash. A mismatch or an
            // empty new password is reported through the operation and returns false without
            // contacting the server. newPassword must not be null.
            if (!IsPasswordCorrect(oldPassword))
            {
                FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                    StringTable.PersonalInfo.OldPasswordNotCorrect), op);
                LogHelper.LogError("AsyncChangePassword,oldPassword不对");
                return false;
            }

            if (newPassword.Length == 0)
            {
                FireImpsErrorInUiThread(new ImpsErrorEventArgs(
                        StringTable.PersonalInfo.NewPasswordNotEmpty), op);
                LogHelper.LogError("AsyncChangePassword,newPassword为空");
                return false;
            }

            SipRequest req = CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("SetPassword"));
            req.Context = op;
            // The plain new password rides in op.ContextForBiz so the response handler can hash
            // and store it; op must therefore not be null.
            op.ContextForBiz = newPassword;
  
            StringWriter buffer = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(buffer, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("password");
                long sid = this.Sid;
                // The passwords leave the client only in the form SecurityHelper.EncryptPass
                // builds from sid and Domain.
                string nep = SecurityHelper.EncryptPass(sid.ToString(), this.Domain, oldPassword, newPassword);
                writer.WriteAttributeString("encrypted-value",nep);
                
                writer.WriteEndElement();
            });
            req.Message.Body = buffer.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(reqChangePassword_FinalResponseReceived);

            ClientLogger.WriteBizOperation("修改密码", req.Message.ToString(), 0, 0);
            SendSipMessage(req);
            // True means the request was sent, not accepted. The result arrives through op or
            // through the error handlers.
            return true;
        }

        void reqChangePassword_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            // On OK, the new password is hashed with a fresh random salt. That hash replaces
            // Password, the current account's password and, if one exists, the latest account's
            // password, so IsPasswordCorrect keeps working. CurrentAccount must be set.
            Imps.Client.Base.SipResponse rsp = e.Response;
            AsyncBizOperation op = rsp.Request.Context as AsyncBizOperation;
            string sNewPassword = op.ContextForBiz as string;
            if (rsp.IsOK)
            {
                // The hash zeroes the byte array it receives; here that is a temporary array from
                // GetBytes.
                sNewPassword = HashPassword(Encoding.UTF8.GetBytes(sNewPassword));
                this.Password = sNewPassword;

                this.CurrentAccount.Password = sNewPassword;
                if (UserAccounts.LastestAccount != null)
                {
                    UserAccounts.LastestAccount.Password = sNewPassword;
                }

                op.FireSuccessedInUiThread(EventArgs.Empty);
            }
            else
            {
                ErrorHelper.HandleReceivedErrorResponse(rsp);
            }
        }

        /// <summary>
        /// 收到异常时触发此事件。
        /// </summary>
        public event EventHandler<ImpsErrorEventArgs> ImpsError;

        /// <summary>
        /// 当自动登录出错时触发此事件。
        /// </summary>
        /// <remarks>
        /// 当 AutoLogin 为 true 时，登录如果出错，则触发此事件。
        /// 如果当前状态为正在登录，且用户已经手动取消登录，则会触发 LoginFaild 事件，不会触发此事件。
        /// </remarks>
        public event EventHandler<ImpsErrorEventArgs> AutoLoginFailed;

        /// <summary>
        /// 异步撤销注册。
        /// </summary>
        /// <param name="op"></param>
        public void AsyncUnregister(AsyncBizOperation op)
        {
            try
            {
                // Sends an UnsubcribeIIC request. On 200 the client logs out with
                // SignoutMode.Unsubsribed, which clears _lastPresence, before reporting success.
                // ErrorHelper routes send errors and timeouts with the unregister-failed text, and
                // failures while building the request are only logged.
                SipRequest req = CreateSipRequest("S");
                req.Context = op;
                req.Message.AddHeader(new SipcEventHeader("UnsubcribeIIC"));

                //output the message to frame in case exception happened
                ErrorHelper.HandleSendRequestErrorAndTimeout(
                    req, this, op, StringTable.Services.UnregisterFailed);

                req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
                {
                    SipcResponse rsp = e.Response.Message;
                    AsyncBizOperation respOp = e.Response.Request.Context as AsyncBizOperation;

                    if (rsp.StatusCode == 200)
                    {
                        AsyncLogout(SignoutMode.Unsubsribed);

                        if (respOp != null)
                        {
                            respOp.FireSuccessedInUiThread(EventArgs.Empty);
                        }
                    }
                    else
                    {
                        ErrorHelper.HandleReceivedErrorResponse(e.Response);
                    }

                };
                SendSipMessage(req);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }
        }
        #endregion

        #region 新服务

        /// <summary>
        /// Service entries keyed by id. InitExServices and LoadServicesNode fill it, and
        /// ChangeExServiceStatus persists it.
        /// </summary>
        private Dictionary<string, ImpsService> _services;

        /// <summary>
        /// 异步订阅扩展服务。
        /// </summary>
        public void AsyncSubscribeService(string serviceId, AsyncBizOperation op)
        {
            AsyncChangeServiceSubscription(serviceId, op, true);
        }

        /// <summary>
        /// 异步退订扩展服务。
        /// </summary>
        public void AsyncUnsubscribeService(string serviceId, AsyncBizOperation op)
        {
            AsyncChangeServiceSubscription(serviceId, op, false);
        }

        private void AsyncChangeServiceSubscription(string serviceId, AsyncBizOperation op, bool subscribe)
        {
            try
            {
                // Sends a services/service body with the id. On 200, success is raised and the
                // local flag updated. On 409, the server already has the requested state, so the
                // local flag is still set to match before the error is raised. 404, 400 and 500
                // map to fixed texts and codes, and any other code to a generic failure text.
                SipRequest req = CreateSipRequest("S");
                req.Message.AddHeader(new SipcEventHeader(subscribe ? "SubscribeService" : "UnsubscribeService"));
                req.Context = op;

                using (StringWriter buffer = new StringWriter())
                {
                    XmlHelper.CreateXmlWriterForSipRequest(buffer, null, delegate(XmlWriter writer, object context)
                    {
                        writer.WriteStartElement("services");
                        writer.WriteStartElement("service");
                        writer.WriteAttributeString("id", serviceId);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    });
                    req.Message.Body = buffer.ToString();
                }

                ErrorHelper.HandleSendRequestErrorAndTimeout(req);
                req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
                {
                    SipcResponse rsp = e.Response.Message;
                    AsyncBizOperation respOp = e.Response.Request.Context as AsyncBizOperation;

                    if (rsp.StatusCode == 200)
                    {
                        respOp.FireSuccessedInUiThread(EventArgs.Empty);
                        ChangeExServiceStatus(serviceId, subscribe);
                        return;
                    }

                    switch (rsp.StatusCode)
                    {
                        case 404:
                            respOp.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgLoginServiceClosed, 501));
                            break;
                        case 400:
                            respOp.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgLogin400, 152));
                            break;
                        case 500:
                            respOp.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.MsgLogin500, 153));
                            break;
                        case 409:
                            {
                                //已订阅或未订阅，同步本地状态
                                string msg = string.Format(subscribe
                                    ? StringTable.MsgSubscribeServiceError_HasSubscribed
                                    : StringTable.MsgUnsubscribeServiceError_NotSubscribe,
                                    StringTable.Services.ServiceName_Galrotro);
                                ChangeExServiceStatus(serviceId, subscribe);
                                respOp.FireImpsErrorInUiThread(new ImpsErrorEventArgs(msg, 500));
                            }
                            break;
                        default:
                            {
                                string msg = string.Format(subscribe
                                    ? StringTable.MsgSubscribeServiceError_Failed
                                    : StringTable.MsgUnsubscribeServiceError_Failed,
                                    StringTable.Services.ServiceName_Galrotro);
                                respOp.FireImpsErrorInUiThread(new ImpsErrorEventArgs(msg));
                            }
                            break;
                    }
                };
                SendSipMessage(req);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }
        }

        public bool IsServiceSubscribed(string id)
        {
            // Returns false both for unknown ids and for known ids that are not subscribed.
            return SubscribedServices.ContainsKey(id) && SubscribedServices[id].Subscribed;
        }

        public Dictionary<string, ImpsService> SubscribedServices
        {
            get { return _services; }
        }

        /// <summary>
        /// 修改扩展服务的订阅状态，并保存到本地。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="subscribe"></param>
        public void ChangeExServiceStatus(string id, bool subscribe)
        {
            // Only a known id has its flag changed and the event raised. The save below runs for
            // any id and rewrites the stored list from every subscribed entry with the current
            // ServiceVersion.
            if (SubscribedServices.ContainsKey(id))
            {
                SubscribedServices[id].Subscribed = subscribe;
                if (ExServicesStatusChanged != null)
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(
                        this, ExServicesStatusChanged,
                        new ExServiceEventArgs(SubscribedServices[id]));
                }
            }

            //保存新服务到本地
            this.PersistentManager.SaveSubscribedServiceInfos(delegate(XmlNode node)
            {
                node.SetNodeAttribute("version", this.ServiceVersion);
                node.InnerXml = this.ToServiceNodeXml();
            });
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        private void InitExServices()
        {
            //添加内置服务
            SubscribedServices.Add("Imps", new ImpsService("Imps", "Fetion服务", string.Empty, true));

            // The built-in entry starts subscribed. GalrotroFederation is added unsubscribed, and
            // only when FixedClientSetting supports it.
            if (FixedClientSetting.Instance.SupportGalrotro)
            {
                SubscribedServices.Add("GalrotroFederation", new ImpsService("GalrotroFederation",
                    "与沃达丰(Galrotro)互通服务", string.Empty, false));
            }
        }

        //加载服务列表xml
        internal void LoadServicesNode(XmlNode servcieNode)
        {
            foreach (XmlNode node in servcieNode.ChildNodes)
            {
                string id = string.Empty, name = string.Empty, desc = string.Empty;
                // Each child element supplies its id, name and desc attributes; other attribute
                // names are ignored.
                foreach (XmlAttribute attrib in node.Attributes)
                {
                    switch (attrib.Name)
                    {
                        case "id":
                            id = attrib.Value;
                            break;
                        case "name":
                            name = attrib.Value;
                            break;
                        case "desc":
                            desc = attrib.Value;
                            break;
                    }
                }

                // Skipped entries: FriendMatching, GalrotroFederation when unsupported, an empty
                // id, and any id whose missing name GetExServiceName cannot supply. Example: an
                // element with only id="X" is skipped, while one with only id="GalrotroFederation"
                // gets its built-in name when supported.
                if (id == "FriendMatching")
                {
                    continue;
                }

                if (!FixedClientSetting.Instance.SupportGalrotro &&
                    id == "GalrotroFederation")
                {
                    continue;
                }

                if (string.IsNullOrEmpty(id))
                {
                    //ignore unknown service
                    continue;
                }

                if (string.IsNullOrEmpty(name))
                {
                    name = GetExServiceName(id);
                }

                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                // A known id is marked subscribed, and each such call rewrites local storage with
                // the ServiceVersion held before this load. A new id is added as subscribed
                // without a save.
                if (SubscribedServices.ContainsKey(id))
                {
                    //有此服务，更改其订阅状态
                    ChangeExServiceStatus(id, true);//会写ECS本地缓存
                }
                else
                {
                    SubscribedServices.Add(id, new ImpsService(id, name, desc, true));
                }
            }
            // ServiceVersion changes only after every child has been processed.
            ServiceVersion = servcieNode.ReadXmlAttributeString("version", false);
        }

        string GetExServiceName(string serviceId)
        {
            // Returns the built-in names for the two fixed ids and empty text for every other id.
            string sName = string.Empty;

            switch (serviceId)
            {
                case "Imps":
                    sName = "Fetion服务";
                    break;

                case "GalrotroFederation":
                    sName = "与沃达丰(Galrotro)互通服务";
                    break;
                default:
                    break;
            }

            return sName;
        }

        private string _serviceVersion = string.Empty;
        internal string ServiceVersion
        {
            get
            {
                return _serviceVersion;
            }
            set
            {
                _serviceVersion = value;
            }
        }

        /// <summary>
        /// 获取当前服务列表::orderedbyRecommandation
        /// </summary>
        /// <returns></returns>
        internal string ToServiceNodeXml()
        {
            StringBuilder buffer = new StringBuilder();
            // Adds one service element per subscribed entry, in dictionary enumeration order;
            // unsubscribed entries are left out.
            foreach (string key in SubscribedServices.Keys)
            {
                ImpsService s = SubscribedServices[key];
                if (s.Subscribed)
                    buffer.Append(string.Format("<service id=\"{0}\" name=\"{1}\" desc=\"{2}\"/>",
                        s.ID, s.Name, s.Description));
            }
            return buffer.ToString();
        }

        /// <summary>
        /// 收发ECS中扩展服务的订阅信息.
        /// </summary>
        public event EventHandler<ExServiceEventArgs> ExServicesStatusChanged;
        #endregion

        #region 修改密码

        /// <summary>
        /// 根据传入的二进制密码，计算出规范验证SHA-1Ex摘要值。
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public string HashPassword(byte[] password)
        {
            // Uses a fresh random 4-byte salt, so two calls with the same password give different
            // strings. The input array is zeroed.
            return DoHashPassword(password);
        }

        /// <summary>
        /// 检查密码是否正确。
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool IsPasswordCorrect(string password)
        {
            // Recovers the salt from the first 8 characters of the stored hash and hashes again
            // with it; equal strings mean the password matches. Password must hold a
            // DoHashPassword result of at least 8 characters, or Substring throws.
            string npwd = DoHashPassword(Encoding.UTF8.GetBytes(password), ComputeAuthResponse.HexToBinary(this.Password.Substring(0, 8)));
            return string.Equals(this.Password, npwd);
        }

        public static string DoHashPassword(byte[] password, byte[] b0)
        {
            // Computes salt + SHA-1(salt + SHA-1(password)) and returns it through
            // ComputeAuthResponse.BinaryToHex. With a 4-byte salt the binary result is 4 + 20 = 24
            // bytes with the salt first, which is why IsPasswordCorrect can read the salt from the
            // start of the string.
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] b = sha1.ComputeHash(password);
                int i;
                // The caller's password bytes are overwritten with zeros once the inner hash is
                // taken, so that array cannot be hashed again afterwards.
                for (i = 0; i < password.Length; i++)
                {
                    password[i] = 0;
                }
                byte[] b2 = new byte[b0.Length + b.Length];
                Buffer.BlockCopy(b0, 0, b2, 0, b0.Length);
                Buffer.BlockCopy(b, 0, b2, b0.Length, b.Length);
                byte[] b3 = sha1.ComputeHash(b2);
                byte[] b4 = new byte[b0.Length + b3.Length];
                Buffer.BlockCopy(b0, 0, b4, 0, b0.Length);
                Buffer.BlockCopy(b3, 0, b4, b0.Length, b3.Length);
                return ComputeAuthResponse.BinaryToHex(b4);
            }
        }

        public static string DoHashPassword(byte[] password)
        {
            // Four bytes from the cryptographic random generator serve as the salt.
            byte[] b0 = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b0);
            }
            return DoHashPassword(password, b0);
        }

        #endregion

        #region 获取URI

        internal void GetUri(string sid, out string uriString, out string mobileNoString)
        {
            // Synchronous lookup of the user's URI and mobile number; the request object stays
            // internal.
            HttpWebRequest req = null;
            DoGetUri(ref req, sid, out uriString, out mobileNoString);
        }

        private void DoGetUri(ref HttpWebRequest req, string sid, out string uriString, out string mobileNoString)
        {
            // POSTs to the configured URI-get address and reads the uri element and the optional
            // mobile-no element of the XML reply. A missing uri element throws
            // NullReferenceException, and network or XML errors propagate to the caller.
            string u = Configuration.SystemSetting.ServerUriSetting.UriGet;
            ClientLogger.WriteLogin("获取 URI", 0, u, 2);

            req = ConnectionFactory.CreateHttpWebRequest(u, this, true, true);

            // An empty sid sends a zero-length body; otherwise the body is the form field Sid,
            // encoded as UTF-8.
            if (string.IsNullOrEmpty(sid))
            {
                req.ContentLength = 0;
            }
            else
            {
                req.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                using (Stream s = req.GetRequestStream())
                {
                    byte[] data = Encoding.UTF8.GetBytes("Sid=" + sid);
                    s.Write(data, 0, data.Length);
                }
            }
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                using (Stream s = resp.GetResponseStream())
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(s);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    ClientLogger.WriteLogin("URI 获取成功", 0, doc.OuterXml, 2);
                    XmlNode n = doc.DocumentElement.SelectSingleNode("uri");
                    uriString = n.ReadXmlAttributeString("value");

                    n = doc.DocumentElement.SelectSingleNode("mobile-no");
                    if (n == null)
                        mobileNoString = string.Empty;
                    else
                        mobileNoString = n.ReadXmlAttributeString("value");
                }
                resp.Close();
            }
        }

        private void DoGetUri(ref HttpWebRequest req)
        {
            string sUri, sMobileNo;
            // Asks without a sid and stores the result directly in _uri and _sid, bypassing the
            // Uri and Sid setters, so no persisted data is loaded here. The mobile number is
            // replaced only when the reply carries one.
            DoGetUri(ref req, string.Empty, out sUri, out sMobileNo);
            this._uri = new IicUri(sUri);
            _sid = _uri.Sid;

            if (!string.IsNullOrEmpty(sMobileNo))
            {
                PersonalInfo.MobileNo = sMobileNo;
            }
        }
        #endregion


        #region SSI

		#region SSI 凭证

		internal static int GetSSIExpirationTime(string ssic)
		{
			// Base64-decodes the credential and reads a 32-bit integer from bytes 1 to 4 in the
			// machine's byte order. A credential that is not Base64, or is shorter than 5 bytes,
			// throws.
			return BitConverter.ToInt32(Convert.FromBase64String(ssic), 1);
		}
		#region KeepSsiLogonTimer

		public int ExpiredSecondsSsi
		{
			get
			{
				return _expiredSecondsSsi;
			}
			set
			{
				// Same scheme as ExpiredSeconds, driving the SSI keep-alive instead. Zero or less
				// unregisters it; an expiry of 3600 gives (3600 − 180) × 10 = 34200 as the period.
				if (_expiredSecondsSsi == value) return;
				_expiredSecondsSsi = value;

				if (_expiredSecondsSsi <= 0)
				{
					GlobalTimer.Unregister(KeepSsiLogonTimer_Tick);
					return;
				}
				ClientLogger.WriteGeneral("设置 SSI 超期时间", String.Format("{0} s", _expiredSecondsSsi));

				int ms = _expiredSecondsSsi;
				if (ms > KeepSigninOffset)
				{
					ms -= KeepSigninOffset;
				}
				ms *= 10;

				GlobalTimer.Register(KeepSsiLogonTimer_Tick, ms, TimerHandlerPriority.Highest);
			}
		}

		private void KeepSsiLogonTimer_Tick(object sender, EventArgs e)
		{
			// As with the SIPC timer, ticks outside Logon do nothing.
			if (Status != UserAccountStatus.Logon)
			{
				return;
			}

			AsyncSsiKeepLogon();
		}

		#endregion

		public string SsicUrlEncoded
		{
			get
			{
				// Reading SsiCredential here can start a blocking SSI sign-in when no credential
				// is held.
				if (string.IsNullOrEmpty(_ssicUrlEncoded))
				{
					_ssicUrlEncoded = HttpWebRequestHelper.UrlEncode(SsiCredential);
				}
				return _ssicUrlEncoded;
			}
		}

		/// <summary>
		/// 获取 SSI 凭证。当无可用 SSI 凭证时，将进行 SSI 认证后自动获取。
		/// </summary>
		public string SsiCredential
		{
			get
			{
				// Under the lock, an empty credential triggers a synchronous HTTP sign-in. Any
				// failure returns String.Empty instead of throwing. A sign-in that returns without
				// a credential leaves the field as it was.
				lock (_syncObjSsiCredential)
				{
					try
					{
						if (string.IsNullOrEmpty(_ssiCredential))
						{
							HttpWebRequest req = null;
							DoSsiSignin(ref req);
						}
					}
					catch
					{
						return String.Empty;
					}
					return _ssiCredential;
				}
			}
			internal set
			{
				lock (_syncObjSsiCredential)
				{
					// An unchanged value is ignored. Otherwise the encoded copy and the SSI expiry
					// are refreshed, and an empty value clears the expiry, which unregisters the
					// SSI timer.
					if (_ssiCredential == value) return;

					_ssiCredential = value;
					_ssicUrlEncoded = HttpWebRequestHelper.UrlEncode(value);

					if (string.IsNullOrEmpty(_ssiCredential))
					{
						this.ExpiredSecondsSsi = 0;
					}
					else
					{
						// The expiry is read from inside the credential itself; see
						// GetSSIExpirationTime.
						this.ExpiredSecondsSsi = User.GetSSIExpirationTime(_ssiCredential);
					}
				}
			}
		}

		internal void ClearSsiCredential()
		{
			// Also empties the encoded copy, so the next SsicUrlEncoded read goes through
			// SsiCredential and may sign in again.
			SsiCredential = String.Empty;
			_ssicUrlEncoded = String.Empty;
		}

		#endregion

		#region SIPC 线程

		private void ClearPreLoginThread()
		{
			Thread threadToAbort = null;
			// The thread reference is detached under the lock and the abort happens outside it, so
			// AsyncPreLogin can install a new thread without waiting. StartAsyncLogin's catch logs
			// the ThreadAbortException, which the runtime rethrows at the end of that catch.
			lock (_syncObjPreLoginThread)
			{
				if (_threadPreLogin == null)
				{
					return;
				}

				threadToAbort = _threadPreLogin;

				_threadPreLogin = null;
			}


			if (threadToAbort.IsAlive)
			{
				threadToAbort.Abort();
			}
		}

		private void AsyncPreLogin()
		{
			AsyncPreLogin(false);
		}

		/// <summary>
		/// 执行长连接登录
		/// </summary>
		/// <param name="sipcOnly"></param>
		private void AsyncPreLogin(bool sipcOnly)
		{
			// Any running login thread is aborted first. The double check under the lock then
			// starts only one new thread even when two callers race.
			ClearPreLoginThread();
			if (_threadPreLogin == null)
			{
				lock (_syncObjPreLoginThread)
				{
					if (_threadPreLogin == null)
					{
						_threadPreLogin = new Thread(new ParameterizedThreadStart(StartAsyncLogin));
						_threadPreLogin.Name = "Imps.Client.Pc PreLogin";
						// The flag reaches StartAsyncLogin as its state object.
						_threadPreLogin.Start(sipcOnly);
					}
				}
			}
		}

		private void StartAsyncLogin(object state)
		{
			try
			{
				// LoginFramework drives the login steps against this user; exceptions are logged
				// and end the thread.
				LoginFramework fw = new LoginFramework(this);
				fw.Login();
			}
			catch (Exception ex)
			{
				ClientLogger.WriteException("登录失败", ex);
			}
		}

		private void HandleImpsError(int err, string errMsg)
		{
			//输出Error数字到UI,方便调试
			int e = err;

			// Code 0 produces arguments without a code, and any other value is passed along; both
			// go to DoLoginFailed.
			if (e == 0)
			{
				DoLoginFailed(new ImpsErrorEventArgs(errMsg));
			}
			else
			{
				DoLoginFailed(new ImpsErrorEventArgs(errMsg, err));
			}
		}
		#endregion

		#region 加载配置

		internal void DoLoadImpsUserConfiguration()
		{
			// Loads the user configuration, then points the history base directory at its
			// configured folder when that setting is not blank; a blank setting keeps the current
			// directory.
			this.Configuration.LoadImpsUserCfg();

			//OK 加载用户配置之后需要重置消息历史记录目录
			string s = this.Configuration.UserSetting.ConversationSetting.DefaultMsgHistoryDir;
			if (!string.IsNullOrEmpty(s) &&
                s.Trim().Length > 0)
            {
                PersistentManager.BaseDirForHistory = s;
			}
		}

		private void DoLoadSystemConfiguration(ref HttpWebRequest req)
		{
			try
			{
				// Loads the cached system configuration first. If its navigator address differs,
				// ignoring case, from the fixed one, the cache and this user's stored
				// configuration, info, contacts and permissions are deleted. Errors in this part
				// are only logged.
				ClientLogger.WriteLoginSuccessed("加载系统配置的本地缓存！", 2);
				Configuration.LoadSysCfg();

                if (!NavigateUrl.Equals(Configuration.SystemSetting.NavigatorServerUri, StringComparison.CurrentCultureIgnoreCase))
                {
                    ClientLogger.WriteLogin("导航服务器地址发生改变，清除本地缓存", 0, Configuration.SystemSetting.NavigatorServerUri + " <==> " + this.NavigateUrl, 2);
                    Configuration.ClearSysCfg();

                    long lUid = PersistentManager.UserId;
                    string sUid = lUid.ToString();
                    PersistentManager.DelUserCfgById(sUid);
                    PersistentManager.DelUserInfoById(sUid);
                    PersistentManager.DelContactsInfoById(sUid);
                    PersistentManager.DelPermissionById(sUid);
                }

				ConnectionFactory.Reset();

			}
			catch (Exception ex)
			{
				ClientLogger.WriteGeneral("加载系统配置的本地缓存发生错误！", ex.ToString());
			}

			// post
			string content = string.Empty;

			// The request names the user and the cached version of each configuration section and
			// is POSTed to the navigator address; network and XML errors propagate.
			using (StringWriter sw = new StringWriter())
			{
				using (XmlTextWriter w = new XmlTextWriter(sw))
				{
					w.WriteStartElement("config");
					{
						w.WriteStartElement("user");
						{
							// Identifies the user by sid only when no mobile number is known,
							// matching how Initialize fills one or the other.
							if (string.IsNullOrEmpty(MobileNo))
							{
								w.WriteAttributeString("sid", Sid.ToString());
							}
							else
							{
								w.WriteAttributeString("mobile-no", MobileNo);
							}
						}
						w.WriteEndElement();

						w.WriteStartElement("client");
						w.WriteAttributeString("type", "PC");
						w.WriteAttributeString("version", FixedClientSetting.Instance.Version);
						w.WriteAttributeString("platform", EnvHelper.GetOsString());
						w.WriteEndElement();

						w.WriteStartElement("servers");
						w.WriteAttributeString("version",
							Configuration.SystemSetting.SvrUriVerion.ToString());
						w.WriteEndElement();

						w.WriteStartElement("service-no");
						w.WriteAttributeString("version",
							Configuration.SystemSetting.SvcNoVerion.ToString());
						w.WriteEndElement();

						w.WriteStartElement("parameters");
						w.WriteAttributeString("version",
						   Configuration.SystemSetting.ParamsVerion.ToString());
						w.WriteEndElement();

						w.WriteStartElement("hints");
						w.WriteAttributeString("version",
							Configuration.SystemSetting.HintsVerion.ToString());
						w.WriteEndElement();

						w.WriteStartElement("http-applications");
						w.WriteAttributeString("version",
							Configuration.SystemSetting.HttpAppUriVerion.ToString());

						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
				content = sw.ToString();
			}

			byte[] data = Encoding.UTF8.GetBytes(content);
			req = ConnectionFactory.CreateHttpWebRequest(NavigateUrl, this, true, false);

			using (Stream reqStream = req.GetRequestStream())
			{
				reqStream.Write(data, 0, data.Length);
			}
			ClientLogger.WriteLogin("从 server 获取最新系统配置", 0, NavigateUrl, 2);

			string sx;
			using (WebResponse resp = req.GetResponse())
			{
				string s = resp.Headers["Date"];
				if (!string.IsNullOrEmpty(s))
				{
					// DateTime.Parse converts a GMT Date header to local time, matching the
					// DateTime.Now fallback in ServerTime. A header that does not parse throws and
					// stops the load.
					ServerTime = DateTime.Parse(s);
				}

				using (Stream respStream = resp.GetResponseStream())
				{
					StreamReader sr = new StreamReader(respStream);
					sx = sr.ReadToEnd();
					sr.Close();
				}
				resp.Close();
			}

			ClientLogger.WriteLoginSuccessed("获取成功，更新本地存储！", 2);
			try
			{
				// The whole reply body is handed to Configuration.InitSysSetting.
				Configuration.InitSysSetting(sx);
			}
			catch (XmlException e)
			{
				throw e;
			}

		}


		#endregion
		#region SSI 登录注销

		/// <summary>
		/// 异步 SSI 注销
		/// </summary>
		private void AsyncSsiSignout()
		{
			try
			{
				// Only drops the local credential; no request is sent, and errors are ignored.
				ClearSsiCredential();
			}
			catch
			{ }
		}


		private void DoSsiSignin(ref HttpWebRequest req)
		{
			try
			{
				// The URL carries sid when positive, otherwise the mobile number. The password
				// follows either URL-encoded as pwd or unchanged as digest, depending on
				// FuncLimitedSetting.SSIEncryptLoginLimited.
				string url = this.Configuration.SystemSetting.ServerUriSetting.UriSsiAppSignIn;
				string pwd;
				if (FuncLimitedSetting.SSIEncryptLoginLimited)
				{
					pwd = "&pwd=" + HttpWebRequestHelper.UrlEncode(Password);
				}
				else
				{
					pwd = "&digest=" + Password;
				}

				// A user with neither sid nor mobile number returns here without a credential and
				// without an error.
				if (Sid > 0)
				{
					url = String.Format("{0}?sid={1}", url, Sid);
				}
				else if (string.IsNullOrEmpty(MobileNo))
				{
					//未知
					return;
				}
				else
				{
					url = String.Format("{0}?mobileno={1}", url, MobileNo);
				}

				ClientLogger.WriteLogin("获取 credential", 0, url, 2);
				req = ConnectionFactory.CreateHttpWebRequest(url + pwd, this, false, false);

				// The response's Cookies collection is filled only when the request has a
				// CookieContainer.
				req.CookieContainer = new CookieContainer();
				Cookie ssic = null;
				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				{
					ssic = resp.Cookies["ssic"];
				}
				// A reply without the ssic cookie raises SSIAuthException. The catch below logs
				// every exception and rethrows it.
				if (ssic == null)
				{
					ClientLogger.WriteLogin("credential 获取失败", 20, "ssic为空", 2);
					throw new SSIAuthException(StringTable.MsgLoginFailed);
				}

				SsiCredential = ssic.Value;

				ClientLogger.WriteLogin("credential 获取成功", 0, string.Empty, 2);
			}
			catch (Exception ex)
			{
				ClientLogger.WriteException("SSI Credential 获取失败", ex);
				throw;
			}
		}


		#endregion

		#region SSI 保持登录
		private bool AsyncSsiKeepLogon()
		{
			// Runs the refresh on the thread pool with 5 retries and always returns true.
			ThreadPool.QueueUserWorkItem(delegate(Object param0)
			{
				DoSsiKeepLogon(5);
			});
			return true;
		}

		private void DoSsiKeepLogon(int retryTimes)
		{
			// Pool threads are reused and a thread name can be set only once, so the name is
			// assigned only when none exists.
			if (Thread.CurrentThread.Name == null)
			{
				Thread.CurrentThread.Name = "Imps.Client.Pc KeepSsiLogon";
			}
			Cookie ssic = null;
			try
			{
				string url = Configuration.SystemSetting.ServerUriSetting.UriSsiAppSignIn;
                ClientLogger.WriteLogin("保持 SSI 登录", 0, url, 0);
				// The refresh first calls the sign-in URL without sid or password in the query; a
				// returned ssic cookie becomes the new credential.
				HttpWebRequest req = ConnectionFactory.CreateHttpWebRequest(url, this, false, true);
				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				{
					ssic = resp.Cookies["ssic"];
					resp.Close();
				}
			}
			catch (Exception ex)
			{
				ClientLogger.WriteLogin("保持 SSI 登录失败", 20, ex.ToString(), 0);
			}

			if (ssic != null)
			{
				SsiCredential = ssic.Value;
				ClientLogger.WriteLogin("credential 获取成功", 0, string.Empty, 0);
				return;
			}

			// Without a cookie it falls back to full sign-in. With retryTimes 5 there are up to
			// six attempts: each of the first five failures is followed by a 60 s sleep, and a
			// sixth failure returns.
			while (!TryDoSsiSignin())
			{
				if (retryTimes-- <= 0)
				{
					return;
				}
				Thread.Sleep(60000);
			}
		}

		bool TryDoSsiSignin()
		{
			// Returns true also when DoSsiSignin returned early without a credential.
			try
			{
				HttpWebRequest req = null;
				DoSsiSignin(ref req);
				return true;
			}
			catch
			{               
				return false;
			}
		}
		#endregion
		#endregion

		#region Sipc

		/// <summary>
		/// 获取注册返回结果
		/// </summary>
		public Reg2Result Reg2Result
		{
			get
			{
				return _reg2Result;
			}
		}

		
		#endregion

		#region Sip 登录和登出
		#region SipConnection 事件

        public bool AsLogon
        {
            get { return IsAsLogon(_status); }
        }

        public static bool IsAsLogon(UserAccountStatus status)
        {
            // True in Logon and OfflineLogon only.
            return (status == UserAccountStatus.OfflineLogon ||
                    status == UserAccountStatus.Logon);
        }

        private bool CheckNetworkInterface(bool isAutoLogin)
        {
            // With no network, an auto-login moves straight to WaitReconnect, while a manual login
            // raises ImpsError synchronously on the calling thread with code 2001 and ignores
            // handler exceptions. Either way, false stops AsyncLogin.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                string sErrContent = String.Format("本次{0}登录时无可用网络连接，登录中止",
                    isAutoLogin ? "自动" : string.Empty);
                ClientLogger.WriteLoginFailed("登录前检查", sErrContent);

                if (isAutoLogin)
                {
                    Status = UserAccountStatus.WaitReconnect;
                }
                else
                {
                    try
                    {
                        if (ImpsError != null)
                        {
                            ImpsError(this, new ImpsErrorEventArgs(NoNetworkErrorSummary, NoNetworkErrorDetial, 2001));
                        }
                    }
                    catch
                    {

                    }
                }

                return false;
            }
            return true;
        }

		private void SipConnection_RequestReceived(object sender, SipRequestReceivedEventArgs e)
		{
			try
			{
                SipRequest req = e.Request;

                // Every N request is answered with 200 OK before any other handling, including
                // registration notices and requests queued for later.
                if (req.Message.Method == "N")
                {
                    SipResponse rsp = CreateSipResponse(req);
                    SendSipMessage(rsp);
                }

				if (HandleReceiveRequest(e.Request))
				{
					return;
				}

                // Raised at once when Logon. Otherwise queued until the Status setter fires the
                // queue on entering Logon or OfflineLogon. Exceptions are logged, not rethrown.
                if (Status == UserAccountStatus.Logon)
                {
                    InnerFireSipRequestReceived(e);
                }
                else
                {
                    // InnerPendingSipRequestReceived takes the same lock again; Monitor locks are
                    // re-entrant, so this does not deadlock.
                    lock (_syncObjPendingSipRequestReceived)
                    {
                        InnerPendingSipRequestReceived.Add(e);
                    }
                }
			}
			catch (Exception ex)
			{
				ClientLogger.WriteException(ex);
			}
        }

        private readonly object _syncObjPendingSipRequestReceived = new object();

        public List<SipRequestReceivedEventArgs> InnerPendingSipRequestReceived
        {
            get
            {
                // Created on first access under the lock. ClearRegState and the flush set the
                // field back to null.
                lock (_syncObjPendingSipRequestReceived)
                {
                    if (_pendingSipRequestReceived == null)
                    {
                        _pendingSipRequestReceived = new List<SipRequestReceivedEventArgs>();
                    }
                    return _pendingSipRequestReceived;
                }
            }
        }
        
        private void InnerFireAllPendingSipRequestReceived()
        {
            // Fires the queued requests in arrival order and then drops the list. If a handler
            // throws, the loop stops and the remaining requests are discarded with the list.
            lock (_syncObjPendingSipRequestReceived)
            {
                try
                {
                    if (null != _pendingSipRequestReceived)
                    {
                        foreach (SipRequestReceivedEventArgs e in _pendingSipRequestReceived)
                        {
                            InnerFireSipRequestReceived(e);
                        }
                    }
                }
                catch
                {

                }
                finally
                {
                    _pendingSipRequestReceived = null;
                }
            }
        }

        private List<SipRequestReceivedEventArgs> _pendingSipRequestReceived = null;

        private void InnerFireSipRequestReceived(SipRequestReceivedEventArgs e)
        {
            SipRequest req = e.Request;
            // N and BN methods go to SipNotifyReceived; every other method goes to
            // SipRequestReceived.
            if (req.Message.Method == "N"
                || req.Message.Method == "BN")
            {
                FuncDispatcher.OnEventHandler(this, this.SipNotifyReceived, e);
            }
            else
            {
                FuncDispatcher.OnEventHandler(this, this.SipRequestReceived, e);
            }
        }

        private void SipConnection_SendFailed(object sender, SendFailedEventArgs e)
        {
            LogHelper.LogSendSipMessageFailed(e.SipMessage, e.Explain, e.FailedException);
        }

        private void SipConnection_ConnectFailed(object sender, Imps.Client.Base.FailedEventArgs e)
        {
            // Once disconnected, connection failures are only logged. In any other state they
            // become a login failure with code 2004.
            LogHelper.LogException(e.FailedException);
            //如果是掉线状态就忽略发生的异常
            if (Status == UserAccountStatus.Disconnected)
            {
                return;
            }
            DoLoginFailed(new ImpsErrorEventArgs(e.Explain, 2004));
        }



        #endregion

        #region SIP 请求发送接口

        internal void SendSipMessage(SipMessageBase msg)
        {
            // The connection is read once into a local. Without one, the message is reported
            // through RaiseSendMessageFailed with the connection-closed text instead of an
            // exception.
            ISipConnection conn = this.SipConnection;
            if (conn != null)
            {
                conn.Send(msg);
                return;
            }

            Imps.Client.Base.Comm.SipMessageHelper.RaiseSendMessageFailed(msg,
                null, StringTable.ClientCommLayerString.ConnectionClosed, null);
        }

        #endregion
        #endregion

        #region SIP 请求创建
        private SipcRequest InnerCreateSipcRequest(string method,
            ref long callId, int cSeq)
        {
            // Builds the bare SIPC request addressed by Domain, with From (the sid), Call-ID and
            // CSeq headers. A null or empty method or Domain throws ArgumentNullException.
            if (string.IsNullOrEmpty(method))
            {
                throw new ArgumentNullException(
                    "You should specify sipc method header!");
            }

            // A call id of 0 or less is replaced by the connection's next id, or by 0 when there
            // is no connection. The new id goes only into this request's header.
            if (callId <= 0)
            {
                callId = (SipConnection == null) ? 0 : SipConnection.NextCallId();
            }
            if (string.IsNullOrEmpty(Domain))
            {
                throw new ArgumentNullException(
                    "Domain should not be null or String.Empty!");
            }
            string s = Sid.ToString();
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException(
                    "Sid should not be null or String.Empty!");
            }

            SipcRequest sipcReq = new SipcRequest(method, Domain);
            sipcReq.AddHeader(new SipcFromHeader(s));
            sipcReq.AddHeader(new SipcCallIdHeader(callId));
            sipcReq.AddHeader(new SipcCSeqHeader(cSeq, method));
            return sipcReq;
        }

        internal SipRequest CreateSipRequest(string method)
        {
            // Standalone request: call id 0 obtains a fresh call id, and CSeq starts at 1.
            return CreateSipRequest(method, 0, 1);
        }

        internal SipRequestEx CreateSipRequestEx(string method, AsyncBizOperation op)
        {
            // Same defaults, wrapped as a SipRequestEx tied to the operation.
            return CreateSipRequestEx(method, 0, 1, op);
        }

        internal SipRequest CreateSipRequest(string method,
            long callId, int cSeq)
        {
            SipcRequest sipcReq = InnerCreateSipcRequest(method, ref callId, cSeq);
            SipRequest req = new SipRequest(sipcReq);
            return req;
        }

        internal SipRequestEx CreateSipRequestEx(string method,
            long callId, int cSeq, AsyncBizOperation op)
        {
            SipcRequest sipcReq = InnerCreateSipcRequest(method, ref callId, cSeq);
            SipRequestEx req = new SipRequestEx(sipcReq, op);
            return req;
        }
        #endregion

        internal SipResponse CreateSipResponse(SipRequest req)
        {
            // Default acknowledgement used for N requests.
            return CreateSipResponse(req, 200, "OK");
        }

        internal SipResponse CreateSipResponse(SipRequest req, int statusCode,
            string reasonPhrease)
        {
            SipcRequest sreq = req.Message;

            SipcResponse sres = new SipcResponse(statusCode, reasonPhrease);
            // Copies From (when present), Call-ID and CSeq from the request, so the peer can match
            // the response, as in SIP. The response also keeps the request.
            if (sreq.From != null)
            {
                sres.AddHeader(req.Message.From);
            }

            sres.AddHeader(sreq.CallId);
            sres.AddHeader(sreq.CSeq);

            SipResponse r = new SipResponse(sres, req);
            return r;
        }

        #region 发送通知事件

        internal void DoLoginFailed(LoginException lex)
        {
            // Manual logins raise ImpsError. Auto-logins raise ImpsError for SSI authentication
            // failures and for the service-closed, unauthorized and not-a-user messages. Every
            // other auto-login failure raises AutoLoginFailed, and the cancel then targets
            // WaitReconnect instead of None.
            bool isAutoLoginFail = false;
            if (!LoginCancelled)
            {
                ImpsErrorEventArgs e = new ImpsErrorEventArgs(lex.PlainText);
                e.ErrorCode = lex.ErrorCode;
                e.BizCode = lex.BizCode;
                if (AutoLogin)
                {
                    switch (lex.ExType)
                    {
                        case ExceptionType.SSIAuthException:
                            FireImpsErrorInUiThread(e);
                            break;
                        default:
                            if (lex.PlainText == StringTable.MsgLoginServiceClosed ||
                                lex.PlainText == StringTable.User.MsgUnauthorization ||
                                lex.PlainText == StringTable.MsgLoginNotIicUser)
                            {
                                //如果用户被关闭(服务器返回的是服务器关闭).
                                //也只能去触发登录框，让用户被迫退出登录.
                                FireImpsErrorInUiThread(e);
                            }
                            else
                            {
                                isAutoLoginFail = true;
                                FireAutoLoginFailedInUiThread(e);
                            }
                            break;
                    }
                }
                else
                {
                    FireImpsErrorInUiThread(e);
                }
            }
            // Runs even after a cancel, when nothing was reported; AsyncCancelLogin does nothing
            // once Logon.
            AsyncCancelLogin(isAutoLoginFail ? UserAccountStatus.WaitReconnect : UserAccountStatus.None);
        }

        internal void DoLoginFailed(ImpsErrorEventArgs e)
        {
            StringBuilder buf = new StringBuilder();
            LogHelper.BuildLogTextForImpsError(buf, e);

            // Logged together with the current LoginStep.
            ClientLogger.WriteLoginFailed(LoginStep, buf.ToString(), 0);

            // Unless already cancelled, an auto-login raises AutoLoginFailed and cancels
            // synchronously into WaitReconnect. A manual login raises ImpsError and cancels on the
            // thread pool into None.
            if (!LoginCancelled)
            {
                if (AutoLogin)
                {
                    FireAutoLoginFailedInUiThread(e);
                    DoCancelLogin(null, UserAccountStatus.WaitReconnect, false);
                }
                else
                {
                    FireImpsErrorInUiThread(e);
                    AsyncCancelLogin();
                }
            }
        }

        internal void FireImpsErrorInUiThread(ImpsErrorEventArgs e)
        {
            LogHelper.LogImpsError(e);
            // Always logged, but raised only in Loginning or Logon; in other states the error
            // reaches no handler.
            if (Status == UserAccountStatus.Loginning || Status == UserAccountStatus.Logon)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread<ImpsErrorEventArgs>(this, ImpsError, e);
            }
        }

        internal void FireAutoLoginFailedInUiThread(ImpsErrorEventArgs e)
        {
            LogHelper.LogImpsError(e);
            // Raised only in Loginning, and the cancelled flag is cleared first.
            if (Status == UserAccountStatus.Loginning)
            {
                _loginCancelled = false;
                FuncDispatcher.InvokeEventHandlerInUiThread<ImpsErrorEventArgs>(this, AutoLoginFailed, e);
            }
        }

        internal void FireImpsErrorInUiThread(ImpsErrorEventArgs e, AsyncBizOperation op)
        {
            // The operation is told first. The user-level ImpsError follows only when there is no
            // operation or the operation has not marked the error handled.
            if (op != null)
            {
                op.FireImpsErrorInUiThread(e);
            }

            if (op == null || !op.IsImpsErrorHandled)
            {
                FireImpsErrorInUiThread(e);
            }
        }
        #endregion 发送通知事件

        #region 状态

        bool LoginCancelled
		{
			get
			{
				return _loginCancelled;
			}
		}
        #endregion

		/// <summary>
		/// 是否是自动登录
		/// </summary>
		public bool AutoLogin
		{
			get
			{
				return _autoLogin;
			}
			set
			{
				_autoLogin = value;
                // Turning auto-login on also clears an earlier cancel, so the new attempt is not
                // silenced.
                if (value)
                {
                    _loginCancelled = false;
                }
			}
		}
	}
}
