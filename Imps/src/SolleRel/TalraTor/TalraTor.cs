/*
 * Implements IFrameworkWindow with no visible window, so the client core can run inside another
 * program as an SDK. The constructor builds the persistent, account, contact and conversation
 * managers, wires the current user's events, starts a timer that drives GlobalTimer and registers
 * a connection manager. The host program learns of events through SDK_Error, SDK_ReceiveMessage
 * and SDK_UserSatusChange. InitUiComponents must run before DoAfterLoaded, because the connection
 * manager is built from CurrentUser.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;
using System.IO.Compression;
using System.IO.IsolatedStorage;

using SolleRel.TalraTor.Contact;
using SolleRel.TalraTor.Event;
using SolleRel.TalraTor.Account;

using Imps.Client;
using Imps.Client.Core;
using Imps.Client.Pc;
using Imps.Client.Base;
using Imps.Client.CommLayer;
using Imps.Client.Utils;
using Imps.Common;
using Imps.Utils;

namespace SolleRel.TalraTor
{
    public class TalraTor:IFrameworkWindow {
        /// <summary>
        /// Created in InitUiComponents; until then CurrentUser returns null.
        /// </summary>
        private IUserAccountManager _mgrAccount;
		private ConversationControl _mgrConversation;
		private IPersistentManager _mgrPersistent;
		private IUnifiedMessageBox _unifiedMessageBox;

		// 登录错误号
		private static readonly int[] UserError = new int[] { 0, 1401, 1404 };

        private ContactBase _contactBase;
        private IContactManager _mgrContact;
        private IPersonalGroupManager _mgrPersonalGroup;//目前无用（如果需要使用需要进行初始化化）
        // Drives the client's GlobalTimer (keep-alive, retries, re-subscribes) every 100 ms, as the
        // timer of a main window would; it is re-armed after each tick, so ticks never overlap.
        private System.Threading.Timer _globalTimer;

        public ConversationControl ConversationControl {
            get { return _mgrConversation; }
        }


        public event EventHandler BeginSuspend;
        public event EventHandler MainWindowLoaded;
        public event EventHandler SuspendRestored;

        /// <summary>
        /// SDK发生错误时触发
        /// </summary>
        public event SDK_ErrorEventHandler SDK_Error;
        public delegate void SDK_ErrorEventHandler(object sender, SDK_ErrorEventArgs fe);
        /// <summary>
        /// Handlers run synchronously on the calling thread; with none attached, the args are built
        /// and dropped.
        /// </summary>
        public void doSDK_Error(object sender, ErrorType et, Exception Message) {
            SDK_ErrorEventArgs ea = new SDK_ErrorEventArgs(et, Message);
            //完成事件触发
            if (SDK_Error != null) {
                SDK_Error(sender, ea);
            }
        }

        public void doSDK_Error(object sender, ErrorType et, string Message) {
            SDK_ErrorEventArgs ea = new SDK_ErrorEventArgs(et,Message);
            //完成事件触发
            if (SDK_Error != null) {
                SDK_Error(sender, ea);
            }
        }

        /// <summary>
        /// SDK收到信息时触发
        /// </summary>
        public event SDK_ReceiveMessageEventHandler SDK_ReceiveMessage;
        public delegate void SDK_ReceiveMessageEventHandler(object sender, SDK_ReceiveMessageEventArgs fe);
        public void doSDK_ReceiveMessage(object sender, Conversation conv, Imps.Client.Core.Contact contact, string message) {
            SDK_ReceiveMessageEventArgs ea = new SDK_ReceiveMessageEventArgs(conv, contact, message);
            //完成事件触发
            if (SDK_ReceiveMessage != null) {
                SDK_ReceiveMessage(sender, ea);
            }
        }

        /// <summary>
        /// SDK内用户状态改变时触发（用户上线/登录时/登录完成）
        /// </summary>
        public event SDK_UserSatusChangedEventHandler SDK_UserSatusChange;
        public delegate void SDK_UserSatusChangedEventHandler(object sender, UserSatusChangedEventArgs e);


		#region SDK初始化&主要事件处理&事件快捷执行
		public TalraTor():this(new string[0]) { }

        public TalraTor(string[] args) {
            // This static setting turns off cross-thread checks for every control in the process,
            // not only for this object.
            Control.CheckForIllegalCrossThreadCalls = false;
            // Any failure during setup is logged and passed on to the caller, so no object is
            // built with null managers.
            try {
                HandleExceptions();
                InitUiComponents();
                // Called directly with null args after InitUiComponents, so CurrentUser already
                // exists when the connection manager is built.
                DoAfterLoaded(this, null);
            }
            catch (Exception ex) {
                ClientLogger.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Parses the notice as XML and ignores it if the text is malformed. It then walks a fixed
        /// shape: a root "msg" element with an "id", a first child "validity" with an "end"
        /// attribute, then "content", then one more element, and it stops at the first piece that
        /// is missing.
        /// </summary>
        private void ConversationManager_ReceiveSystemMessage(object sender, ImpsNotifyEventArgs e) {
            UiErrorHelper.HandEventSafely(this, delegate() {
                string rootInnerText = e.Text;

                XmlDocument msg = new XmlDocument();
                msg.XmlResolver = null;
                try {
                    msg.LoadXml(rootInnerText);
                } catch {
                    return;
                }
                XmlElement rootNode = msg.DocumentElement;

                if (rootNode != null && rootNode.Name == "msg") {
                    String msgid = XmlHelper.ReadXmlAttributeString(rootNode, "id");
                    if (!String.IsNullOrEmpty(msgid)) {
                        XmlElement node = rootNode.FirstChild as XmlElement;

                        if (node != null && node.Name == "validity") {
                            String time = XmlHelper.ReadXmlAttributeString(node, "end");
                            if (!String.IsNullOrEmpty(time)) {
                                node = node.NextSibling as XmlElement;
                                if (node != null && node.Name == "content") {
                                    String title = node.InnerText;
                                    node = node.NextSibling as XmlElement;
                                    if (node != null) {
                                        String detail = node.InnerText;
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        private void CurrentUser_ExServicesStatusChanged(object sender, ExServiceEventArgs e) {
        }

        private void CurrentUser_ImpsError(object sender, ImpsErrorEventArgs e) {
            Array.IndexOf<int>(UserError, e.ErrorCode);
        }

        /// <summary>
        /// Forwards the original sender, the User, not this object.
        /// </summary>
        private void CurrentUser_StatusChanged(object sender, UserSatusChangedEventArgs e) {
            //账户状态事件触发
            if (SDK_UserSatusChange != null) {
                SDK_UserSatusChange(sender, e);
            }
        }

        private void DoAfterLoaded(object sender, EventArgs e) {
            try {
                GlobalTimer.Unregister(new EventHandler(DoAfterLoaded));

                // Only one connection manager is registered per process; if one already exists, it
                // is kept and none is built from this instance's user.
                if (!ConnectionFactory.HasRegisteredConnectionManager()){
                    IConnectionManager connMgr = new ConnectionManagerImp(this.CurrentUser);
                    ConnectionFactory.RegisterConnectionManager(connMgr);
                }
            } catch (Exception ex){
                // The error is handled here and not rethrown, so construction still completes if
                // registration fails.
                UiErrorHelper.HandExceptionSafely(this, ex);
            }
        }
		#endregion

		#region 主要方法表
		public IUserAccountManager AccountManager {
            get{ return _mgrAccount; }
        }

        public ContactBase ContactControl {
            get { return _contactBase; }
        }

        public IConversationManager ConversationManager{
            get
            {
                if (_mgrConversation == null)
                {
                    _mgrConversation = new ConversationControl(this);
                }
                return _mgrConversation;
            }
        }

        /// <summary>
        /// Null until _mgrAccount is assigned in InitUiComponents.
        /// </summary>
        internal User CurrentUser{
            get
            {
                if (_mgrAccount == null)
                {
                    return null;
                }
                else
                {
                    return _mgrAccount.CurrentUser;
                }
            }
        }

        public void ShowAbout(IWin32Window owner) {
        }

        public DialogResult ShowOptions(string name) {
            return ShowOptions(null, name);
        }

        public DialogResult ShowOptions(IWin32Window owner, string name) {
            return DialogResult.OK;
        }

        public void ShowEntryPoint() {
        }

        public void ActiveMainWindow() {

        }

        private void InnerCloseChildWindows() {
            
        }

        private void HandleExceptions() {
            
        }

        public void HideMainWindow() {
        }

        /// <summary>
        /// The user's event handlers are attached right after the account manager exists, and a
        /// failure there reaches the constructor and is rethrown.
        /// </summary>
        private void InitUiComponents() {
			_mgrPersistent = new PersistentManager(this);
            _mgrAccount = new UserAccountManager(this);

            CurrentUser.StatusChanged += CurrentUser_StatusChanged;
            CurrentUser.ImpsError += CurrentUser_ImpsError;
            CurrentUser.ExServicesStatusChanged += CurrentUser_ExServicesStatusChanged;
            AccountManager.CurrentUser.ConversationManager.ReceiveSystemMessage += ConversationManager_ReceiveSystemMessage;

            _contactBase = new ContactBase(this);

            // A failure here is only logged and leaves _mgrConversation null; the
            // ConversationManager property tries to create it again on first access.
            try {
                if (_mgrConversation == null) {
                    _mgrConversation = new ConversationControl(this);
                }
            } catch (Exception ex) {
                ClientLogger.WriteException(ex);
            }

            // A period of Infinite makes this a one-shot timer that first fires after 100 ms.
            _globalTimer = new System.Threading.Timer(GlobalTimer_Tick, null, 100, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not on a UI thread.
        /// </summary>
        private void GlobalTimer_Tick(object state) {
            try {
                GlobalTimer.OnTick(this, EventArgs.Empty);
            } finally {
                // Because this sits in finally, the timer is re-armed whether or not OnTick
                // finishes normally.
                _globalTimer.Change(100, System.Threading.Timeout.Infinite);
            }
        }

		public bool NavigateToTab(string tabName, string args) {
			return true;
        }

        private void ShowUserInfo() {
        }



        /// <summary>
        /// Each read returns a new Container, so components added through one read are not seen
        /// through the next.
        /// </summary>
        public IContainer ComponentContainer {
            get { return new System.ComponentModel.Container(); }
        }

        public IContactManager ContactManager {
            get { return _mgrContact; }
        }

        public IImportExportManager ImportExportManager {
            get { return null; }
        }

        public IIVRManager IVRManager {
            get { return null; }
        }

        public string MainAppPath {
            get { return System.IO.Path.Combine(FilePathHelper.AppBaseDir, "TalraTor.dll"); }
        }

        public Form MainWindow {
            get { return null; }
        }

        public IMessageHistoryManager MessageHistoryManager {
            get { return null; }
        }

        public IPersistentManager PersistentManager {
            get { return _mgrPersistent; }
        }

        public IPersonalGroupManager PersonalGroupManager {
            get { return null; }
        }

        private Size RestoredSize {
            get { return new Size(); }
        }

        /// <summary>
        /// Created on first access and shared from then on; Login and the error paths show
        /// exceptions through it.
        /// </summary>
        public IUnifiedMessageBox UnifiedMessageBox {
            get {
                if (_unifiedMessageBox == null) {
                    _unifiedMessageBox = new UnifiedMessageBox(this);
                }
                return _unifiedMessageBox;
            }
        }

        public bool CanShowWindow {
            get { return false; }
        }
		#endregion
    }
}
