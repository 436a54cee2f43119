/*
 * Sets the user's main presence as one step of login and blocks the calling thread until the
 * server answers or the timeout passes. Execute starts an asynchronous change. Its success and
 * error handlers store the outcome in result and signal the shared AutoResetEvent that Execute
 * waits on. Only after a success is the account marked as logged on and saved locally. Execute
 * returns the outcome the handlers recorded.
 */
using System;
using System.Threading;
using Imps.Common;
using Imps.Client.Base;
using Imps.Utils;

namespace Imps.Client.Core
{
    public sealed class ChangePresenceAction : LoginAction
    {
        #region Constants
        private const string errorMessage = "修改在线状态的时候发生错误";
        #endregion

        #region Variables
        /// <summary>
        /// Created on the first Execute and reused by later calls. Both handlers call Set on it, so
        /// it must exist before the asynchronous change is started.
        /// </summary>
        private AutoResetEvent waitChange;
        private bool result;
        #endregion

        #region Constructors
        public ChangePresenceAction(User user, ILoginListner listener)
            : base(user, listener)
        {
        }
        #endregion

        #region Properties
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.ChangePresence;
            }
        }

        public override bool LocalCacheHit
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Methods
        public override void Clear()
        {
            this.User.Presence.Clear();
        }

        public override bool Execute()
        {
            try
            {
                NotifyMessage("开始设置在线状态");
                // Reset so that a success from an earlier run cannot carry into this one. It stays
                // false if the wait below times out.
                result = false;
                AsyncBizOperation changePresenceCallBack = new AsyncBizOperation(this.User);
                changePresenceCallBack.Successed +=new EventHandler(op_Successed);
                changePresenceCallBack.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
                if (waitChange == null)
                {
                    waitChange = new AutoResetEvent(false);
                }

                MainPresence presence = GetCurrentLoginPresence();
                this.User.Presence.AsyncChangeMainPresence(presence, string.Empty, changePresenceCallBack);

                // Waits TimeOut milliseconds. If the wait times out, no handler has written
                // result, so Execute reports the failure here and then returns false.
                if (!waitChange.WaitOne(TimeOut, false))
                {
                    NotifyLoginFailed("等待设置状态超时", ExceptionType.SipCException, null);
                }

                if (result)
                {
                    this.User.Status = UserAccountStatus.Logon;
                    try
                    {
                        // A failure while saving is only reported. The login still counts as
                        // successful, because result is already true and the status is already
                        // Logon.
                        UserAccounts.SaveToLocal();
                        UserAccounts.TrySaveLastestAccount(true);
                    }
                    catch (Exception e) 
                    {
                        NotifyException(errorMessage, e);
                    }
                }
                NotifyMessage("设置在线状态结束");
            }
            catch (ThreadAbortException e)
            {
                NotifyWarning(errorMessage, e);
            }
            catch (Exception e)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, e);
            }

            return result;
        }

        /// <summary>
        /// Reports the failure before waking Execute. Execute then sees result as false and leaves
        /// the account status unchanged.
        /// </summary>
        private void op_ImpsError(object sender, ImpsErrorEventArgs e)
        {
            NotifyLoginFailed(errorMessage, ExceptionType.CommonException, e.ErrorException);
            result = false;
            waitChange.Set();
        }

        private void op_Successed(object sender, EventArgs e)
        {
            result = true;
            waitChange.Set();
        }

        public override void Cancel()
        {
            
        }

        public override void Dispose()
        {
            
        }
        #endregion
    }
}
