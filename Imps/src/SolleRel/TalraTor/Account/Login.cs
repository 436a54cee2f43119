/*
 * Holds a user id and password hash set from outside, checks them, and starts or cancels a login
 * through UserAccountManager. FillUserIdAndPassword or CurrentId must run before DoLogin, since
 * CheckInput reads both fields. The isLogining flag lets DoLoginOrCancel switch between starting
 * and cancelling. Progress and failure text reach the host through doSDK_Error with
 * ErrorType.Login, not through a label.
 */
using System;
using System.Windows.Forms;
using SolleRel.TalraTor.Contact;
using Imps.Client;
using Imps.Client.Core;
using Imps.Client.Pc;
using Imps.Client.Utils;
using Imps.Common;
using Imps.Utils;
using SolleRel.TalraTor.Event;

namespace SolleRel.TalraTor.Account {
    public class Login{
        private UserAccountManager _manager;
        /// <summary>
        /// Set true only after LoginAs returns without throwing, and false only after a cancel call
        /// succeeds.
        /// </summary>
        private bool isLogining;
        /// <summary>
        /// The offline check in DoLogin runs only when this equals OfflineLogin.
        /// </summary>
        private MainPresence _initPresence = MainPresence.Invisible;
        private UserAccounts.AccountData currentAd;
        private string userid;
        private string pwdhash;

        public Login(UserAccountManager manager) {
            _manager = manager;
        }

        /// <summary>
        /// A failure while posting the status text is ignored so the cancel is still attempted; if
        /// the cancel throws, isLogining stays true and the exception is shown.
        /// </summary>
        internal void CancelLogin() {
            try {
                UpdateStepLabelText("取消中...");
            } catch { }
            try {
                _manager.CurrentUser.AsyncCancelLogin();
                isLogining = false;
            } catch (Exception ex) {
                _manager.FrameworkWnd.UnifiedMessageBox.ShowException(ex);
                return;
            }
        }

        /// <summary>
        /// Accepts an id only if it starts with 1 to 9, parses as a positive Int64 and passes IsSid
        /// or IsSelmelinMobileNo, and only with a non-empty password. Example: "0123" fails on its
        /// first character, and because || short-circuits, TryParse never runs and id stays 0.
        /// </summary>
        internal bool CheckInput(out long id, out string password) {
            id = 0;
            password = pwdhash;
            // Checked first because userid[0] would throw on an empty string.
            if (userid.Length <= 0){
                return false;
            }

            char rootc = userid[0];
            bool bIDTypeError = (rootc < '1') || (rootc > '9') || !Int64.TryParse(userid, out id);
            bool bPWError = password.Length <= 0;
            bool checkSidLogin =ImpsHelper.IsSid(id);
            bool checkCmccMobileNoLogin =ImpsHelper.IsSelmelinMobileNo(id);

            if (bIDTypeError||id <= 0 || (!checkSidLogin && !checkCmccMobileNoLogin)){
                return false;
            }
            if (bPWError){
                return false;
            }
            return true;
        }

        internal bool DoLogin() {
            return DoLogin(false);
        }

        private bool DoLogin(bool auto) {
            try {
                long id;
                string password;
                if (!CheckInput(out id, out password)) {
                    return false;
                }

                // Offline login compares the stored account's password with pwdhash, so it works
                // only for an account already saved on this machine.
                if (_initPresence == MainPresence.OfflineLogin) {
                    try {
                        currentAd = Imps.Client.Core.UserAccounts.GetAccount(id.ToString());
                        if (currentAd == null) {
                            UpdateStepLabelText("请连接服务器，验证帐户信息后，才能脱机登录！");
                            return false;
                        }
                        // The finally block below clears currentAd on every path, so the stored
                        // account never stays on this object after the check.
                        if (!String.Equals(password, currentAd.Password)) {
                            UpdateStepLabelText("帐号或密码错误！");
                            return false;
                        }
                    } catch { return false; } finally { currentAd = null; }
                }

                // The auto flag is passed through unchanged.
                _manager.LoginAs(id, password, _initPresence, auto);
                isLogining = true;
                return true;

            } catch (Exception ex) {
                // The exception is both shown and logged, and the caller gets false.
                _manager.FrameworkWnd.UnifiedMessageBox.ShowException(ex);
                ClientLogger.WriteException(ex);
                return false;
            }
        }

        private void DoLoginOrCancel() {
            if (!isLogining) {
                UpdateStepLabelText("正在登录...");
                DoLogin();
            } else {
                UpdateStepLabelText("正在取消登录...");
                CancelLogin();
            }
        }

        /// <summary>
        /// When SSIEncryptLoginLimited is false, the password is hashed from its UTF-8 bytes by
        /// CurrentUser.HashPassword; otherwise it is kept exactly as given, so pwdhash holds one
        /// form or the other depending on that setting.
        /// </summary>
        internal void FillUserIdAndPassword(string id, string pass) {

            if (!FuncLimitedSetting.SSIEncryptLoginLimited) {
                this.userid = id;
                this.pwdhash =_manager.CurrentUser.HashPassword(System.Text.Encoding.UTF8.GetBytes(pass));
            } else {
                this.userid = id;
                this.pwdhash = pass;
            }
        }

        private void UpdateStepLabelText(string newLabelText) {
            _manager.FrameworkWnd.doSDK_Error(this, ErrorType.Login, newLabelText);
        }

        /// <summary>
        /// The setter ignores an empty string and keeps the previous id, but it does accept null.
        /// </summary>
        public string CurrentId{
            set {
                if (value != string.Empty) {
                    userid = value;
                }
            }
            get{
                return userid;
            }
        }
    }
}
