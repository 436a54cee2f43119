/*
 * Handles login, logout and presence changes for one User object, which the constructor creates
 * and hands to a Login control. Logout raises BeforeUserLogOut, and a presence change raises
 * BeforeUserMainPresenceChange. InnerContinueAfterImpsCancel then reads the cancel arguments those
 * handlers fill in and decides whether the asynchronous User call runs. A presence change that
 * crosses between OfflineLogin and any other presence takes a different path: it logs out forcibly
 * and logs in again from a StatusChanged handler, using the saved password and target presence.
 * Several interface members return null or have empty bodies.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Imps.Client;
using Imps.Client.Core;
using static Imps.Client.Core.UserAccounts;
using Imps.Client.Pc;
using Imps.Client.Utils;
using Imps.Common;

namespace SolleRel.TalraTor.Account
{
    public class UserAccountManager : IUserAccountManager
    {
        #region Class-wide variables

        private const int MenuTextLength = 30;
        /// <summary>
        /// Assigned only in the constructor in the shown code, so CurrentUser, CurrentUserStatus
        /// and FunctionHelper.CurrentUser all refer to the same instance.
        /// </summary>
        private User _currentUser;
        /// <summary>
        /// Built with this manager; Login and FillUserIdAndPassword forward to it.
        /// </summary>
        private Login _entryControl;
        private TalraTor _frameworkWnd;
        /// <summary>
        /// Written only inside InnerContinueAfterImpsCancel's non-force path and reset by its
        /// finally block.
        /// </summary>
        private bool _msgBoxPending;
        /// <summary>
        /// The presence to log in with after an online/offline switch; miPresence_Click writes it
        /// and UserStatusChangedOnlineOfflineSwitch reads it.
        /// </summary>
        private MainPresence _switchTarget;
        /// <summary>
        /// Counts requests to subscribe the switch handler; only the increment that reaches 1
        /// actually subscribes.
        /// </summary>
        private int statusChangedEventCount;
        /// <summary>
        /// The password captured before a forced logout and restored before the re-login that
        /// follows it.
        /// </summary>
        private string switchPassword;

        #endregion

        /// <summary>
        /// 自己退出事件
        /// </summary>
          public event EventHandler<ImpsCancelEventArgs> BeforeUserLogOut;// 自己退出事件
          /// <summary>
          /// Raised by ChangePresence with the target presence; handlers may set Cancel and add
          /// reasons, questions or cancel operations.
          /// </summary>
          public event EventHandler<BeforeMainPresenceChangeEventArgs> BeforeUserMainPresenceChange;// 改变在线状态之前发生的事件


        #region Constructor

        public UserAccountManager(TalraTor framework)
        {
            _frameworkWnd = framework;
            // The User is built from the framework's PersistentManager and subscribed before the
            // Login control is created with this manager.
            this._currentUser = new User(framework.PersistentManager);
            this._currentUser.RegistrationNotifyReceived += new EventHandler<ImpsNotifyEventArgs>(this._currentUser_RegistrationNotifyReceived);
            this._entryControl = new Login(this);

            // Shares the same User instance through the static FunctionHelper.CurrentUser.
            FunctionHelper.CurrentUser = this._currentUser;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Computes a title with a fallback but does not use it; only an exception reaches the
        /// host.
        /// </summary>
        private void _currentUser_RegistrationNotifyReceived(object sender, ImpsNotifyEventArgs e)
        {
            try
            {
                string message = e.Title ?? string.Empty;
                if (message.Length <= 0)
                {
                    message = "TalraTor 2008";
                }
            }
            catch (Exception exception)
            {
                _frameworkWnd.UnifiedMessageBox.ShowError(exception.ToString());
            }
        }

        /// <summary>
        /// Runs a non-forced logout; if a handler refuses, cancel becomes true and the closing is
        /// cancelled. The catch swallows every exception, so a failing logout leaves e.Cancel
        /// unchanged.
        /// </summary>
        private void _frameworkWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                bool cancel = false;
                this.Logout(ref cancel);
                if (cancel)
                {
                    e.Cancel = true;
                }
            }
            catch
            {}
        }

        private void _frameworkWnd_Loaded(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// The change starts only if InnerContinueAfterImpsCancel, called without force, returns
        /// true. For example, if no handler sets Cancel, AsyncChangeMainPresence runs with the
        /// given presence and description.
        /// </summary>
        private void ChangePresence(MainPresence presence, string desc)
        {
            BeforeMainPresenceChangeEventArgs be = new BeforeMainPresenceChangeEventArgs(presence);
            FuncDispatcher.OnEventHandler(this, BeforeUserMainPresenceChange, be);
            if (InnerContinueAfterImpsCancel(be, false))
            {
                CurrentUser.Presence.AsyncChangeMainPresence(presence, desc);
            }
        }
       
        public void DoLogin()
        {
            this.Login();
        }

        /// <summary>
        /// 填写用户名和密码
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pass"></param>
        /// <param name="autoLogin"></param>
        public void FillUserIdAndPassword(string id, string pass, bool autoLogin)
        {
            _entryControl.FillUserIdAndPassword(id, pass);
        }

        /// <summary>
        /// Proposes the new SMS status value, then commits it through an AsyncBizOperation that has
        /// IsImpsErrorHandled set to true.
        /// </summary>
        private void InnerChangeSmsStatus(TimeSpan ts)
        {
            CurrentUser.Presence.SmsStatus.ProposedValue = ts;
            AsyncBizOperation biz = new AsyncBizOperation();
            biz.IsImpsErrorHandled = true;
            CurrentUser.Presence.CommitChanges(biz);
        }

        /// <summary>
        /// Returns true when the operation may go ahead. Cancel reasons are reported and stop it;
        /// cancel questions are answered "really cancelled" to every delegate, and this path returns
        /// false. A force call invokes every delegate with false and proceeds.
        /// </summary>
        private bool InnerContinueAfterImpsCancel(ImpsCancelEventArgs e, bool force)
        {
            // When no handler set Cancel, execution skips to the final return true, and no cancel
            // operation delegate is called.
            if (e.Cancel)
            {
                try
                {
                    if (force)
                    {
                        // The force path ignores reasons and questions entirely.
                        foreach (ImpsCancelOperationDelegate del in e.CancelOperations)
                        {
                            del.Invoke(false);
                        }
                        return true;
                    }
                    else
                    {
                        // Guards against re-entrant handling while a cancel is already being
                        // processed; the finally block always clears it.
                        if (_msgBoxPending)
                        {
                            return false;
                        }
                        else
                        {
                            _msgBoxPending = true;

                            // Cancel because error
                            if (e.CancelReasons.Count > 0)
                            {
                                // Reasons are joined with CRLF; for example, "A" and "B" become
                                // "A\r\nB", which is reported as a Login error. Because of this
                                // early return, questions are never examined when any reason
                                // exists.
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                                foreach (string reason in e.CancelReasons)
                                {
                                    if (sb.Length > 0)
                                    {
                                        sb.Append("\r\n");
                                    }
                                    sb.Append(reason);
                                }
                                _frameworkWnd.doSDK_Error(this, SolleRel.TalraTor.Event.ErrorType.Login, sb.ToString());
                                return false;
                            }

                            // Cancel because question
                            if (e.CancelQuestions.Count > 0)
                            {
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                                foreach (string question in e.CancelQuestions)
                                {
                                    if (sb.Length > 0)
                                    {
                                        sb.Append("\r\n");
                                    }
                                    sb.Append(question);
                                }
                                bool realCancelled = true;
                                foreach (ImpsCancelOperationDelegate del2 in e.CancelOperations)
                                {
                                    del2.Invoke(realCancelled);
                                }
                                if (!realCancelled)
                                {
                                    return true;
                                }
                                return false;
                            }
                            // Cancel set with no reasons and no questions stops the operation
                            // without any report.
                            return false;
                        }
                    }
                }
                finally
                {
                    _msgBoxPending = false;
                }
            }
            return true;
        }

        /// <summary>
        /// On refusal, cancel is set so callers such as the window-closing handler can keep the
        /// window open.
        /// </summary>
        private bool InnerLogout(ref bool cancel, bool force)
        {
            ImpsCancelEventArgs be = new ImpsCancelEventArgs();
            // Subscribers to BeforeUserLogOut decide the outcome through the args they fill in.
            FuncDispatcher.OnEventHandler(this, BeforeUserLogOut, be);
            bool result = InnerContinueAfterImpsCancel(be, force);
            if (result)
            {
                // This branch returns without touching cancel, so the caller's flag keeps whatever
                // value it came in with.
                CurrentUser.AsyncLogout();
                return result;
            }
            cancel = true;
            return result;
        }

        public bool Login()
        {
            // Returns whatever the Login control's DoLogin reports.
            return this._entryControl.DoLogin();
        }

        /// <summary>
        /// Initializes the user with the numeric id before logging in; the id is stored in the
        /// account data in string form.
        /// </summary>
        internal void LoginAs(long id, string pass, MainPresence mp, bool auto)
        {
            // Initialize runs before the account data is set and before AsyncLogin, so the login
            // starts with the id and password already in place.
            this.CurrentUser.Initialize(id, pass);
            this.CurrentUser.CurrentAccount = new AccountData(id.ToString(), pass, auto, mp);
            this.CurrentUser.AsyncLogin(mp, auto);
        }

        /// <summary>
        /// login状态，那么Logout，反之亦然
        /// </summary>
        /// <returns></returns>
        public bool LoginOrLogout()
        {
            try
            {
                // Returns false while a login or logout is in progress; any other state than
                // logged on starts a login.
                switch (this.CurrentUserStatus)
                {
                    case UserAccountStatus.Loginning:
                    case UserAccountStatus.Logouting:
                        return false;
                    // Both Logon and OfflineLogon lead to a logout; the cancel flag is discarded,
                    // and only Logout's return value is passed back.
                    case UserAccountStatus.Logon:
                    case UserAccountStatus.OfflineLogon:
                        {
                            bool cancel = false;
                            return this.Logout(ref cancel);
                        }
                }
                return this.Login();
            }
            catch (Exception exception)
            {
                // Any exception is reported as a Login error, and the method then returns false.
                _frameworkWnd.doSDK_Error(this, SolleRel.TalraTor.Event.ErrorType.Login, exception);
            }
            return false;
        }

        public bool Logout(ref bool cancel)
        {
            return this.InnerLogout(ref cancel, false);
        }

       

        /// <summary>
        /// Passes force as true, so even cancelled arguments lead to AsyncLogout; the cancel result
        /// is discarded.
        /// </summary>
        public void LogoutForcibly()
        {
            bool cancel = false;
            this.InnerLogout(ref cancel, true);
        }

        public void miBySms_Click(object sender, EventArgs e)
        {
            UiErrorHelper.HandEventSafely(this.FrameworkWnd, delegate
            {
                // TimeSpan.Zero is the value proposed for the SMS status.
                this.InnerChangeSmsStatus(TimeSpan.Zero);
            });
        }

        private void miPresence_Click(object sender, EventArgs e)
        {
            UiErrorHelper.HandEventSafely(this.FrameworkWnd, delegate
            {
                ToolStripMenuItem menu = (ToolStripMenuItem)sender;
                // Items whose Tag is not a CustomPresence are ignored, and so is a choice whose
                // presence and text already match the current ones.
                if (menu.Tag is CustomPresence)
                {
                    CustomPresence p = (CustomPresence)menu.Tag;
                    if ((CurrentUser.Presence.MainPresence != p.BasicPresence) || (CurrentUser.Presence.Text != p.Desccription))
                    {
                        MainPresence mp = p.BasicPresence;

                        // Check online offline status difference from SMS Presence
                        if (((CurrentUser.Presence.MainPresence == MainPresence.OfflineLogin) && (mp != MainPresence.OfflineLogin))
                            || ((CurrentUser.Presence.MainPresence != MainPresence.OfflineLogin) && (mp == MainPresence.OfflineLogin)))
                        {
                            // if so, we need to re-login the user-account

                            // Register event listener
                            if (Interlocked.Increment(ref statusChangedEventCount) == 1)
                            {
                                // Subscribing only on the first increment keeps repeated clicks
                                // before the Logoff notice from attaching the handler more than
                                // once.
                                CurrentUser.StatusChanged += new EventHandler<UserSatusChangedEventArgs>(this.UserStatusChangedOnlineOfflineSwitch);
                            }

                            // Prepare data for event handler
                            switchPassword = CurrentUser.Password;
                            this.LogoutForcibly();
                            // _switchTarget is set after LogoutForcibly returns; a Logoff notice
                            // raised synchronously inside that call would log in with the previous
                            // target.
                            _switchTarget = mp;
                        }
                        else
                        {
                            ChangePresence(p.BasicPresence, p.Desccription);
                        }
                    }
                }
            });
        }

        public void Register()
        {
        }

        public void Unregister()
        {
        }

        private void UserStatusChangedOnlineOfflineSwitch(object sender, UserSatusChangedEventArgs e)
        {
            // Status changes other than Logoff are ignored, and the handler stays subscribed until
            // a Logoff arrives.
            if (e.NewStatus == UserAccountStatus.Logoff)
            {
                // Detaches once per counted subscription, then resets the counter so the next
                // switch attaches afresh.
                do
                {
                    this.CurrentUser.StatusChanged -= new EventHandler<UserSatusChangedEventArgs>(this.UserStatusChangedOnlineOfflineSwitch);
                }
                while (Interlocked.Decrement(ref statusChangedEventCount) > 0);
                statusChangedEventCount = 0;
                CurrentUser.Password = switchPassword;
                // Logs in with the presence chosen in miPresence_Click and auto set to false.
                CurrentUser.AsyncLogin(_switchTarget, false);
            }
        }


        #region IUserAccountManager 成员

        
        public User CurrentUser
        {
            get
            {
                return _currentUser;
            }
        }

        public UserAccountStatus CurrentUserStatus
        {
            get
            {
                // Reports None when no user object exists.
                if (this._currentUser != null)
                {
                    return this._currentUser.Status;
                }
                return UserAccountStatus.None;
            }
        }

        /// <summary>
        /// This property and the menu and control properties below always return null.
        /// </summary>
        public Control EntryPointControl
        {
            get { return null; }
        }

        internal TalraTor FrameworkWnd
        {
            get
            {
                return this._frameworkWnd;
            }
        }

        internal bool IsLogon
        {
            get
            {
                // False for OfflineLogon, even though LoginOrLogout treats that status as logged
                // in.
                return (this.CurrentUserStatus == UserAccountStatus.Logon);
            }
        }

        public ToolStripItem[] OperationMenuItems
        {
            get
            {
                return null;
            }
        }

        public ContextMenuStrip TrayIconMenu
        {
            get
            {
                return null;
            }
        }


        public Control UserInfoControl
        {
            get
            {
                return null;
            }
        }

        public ToolStripItem UserMenuItem
        {
            get
            {
                return null;
            }
        }

        void IUserAccountManager.OnOperationMenuItemsOpening(ToolStripMenuItem operationMenuItem)
        {
        }

        #endregion
    }
}
