/*
 * Fetches detailed information for every contact as one step of login, blocking until the batch
 * request reports back or a five-minute limit passes. Execute starts the asynchronous batch fetch.
 * The success and error handlers write result and signal the shared AutoResetEvent that Execute
 * waits on. Retry passes its RetryResult on to the contact list. LocalCacheHit always reports
 * true.
 */
using System;
using System.Threading;
using Imps.Common;
using Imps.Client.Base;
using Imps.Utils;
using System.Xml.XPath;
using Imps.Client.Core.Login;

namespace Imps.Client.Core
{
    public sealed class ContactInfoCardAction : LoginAction
    {
        #region Constants
        /// <summary>
        /// 5 * 60 * 1000 = 300000 milliseconds. The TimeOut override returns this value, so the
        /// wait in Execute uses it instead of the base value.
        /// </summary>
        private const int ContactInfoTimeOut = 5 * 60 * 1000;
        private const string errorMessage = "获取联系人详细信息出现错误";
        #endregion

        #region Variables
        private bool result;
        private AutoResetEvent waitContactInfo;
        #endregion

        #region Constructors
        public ContactInfoCardAction(User user, ILoginListner listner)
            : base(user, listner)
        {
        }
        #endregion

        #region Properties
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.GetContactsInfo;
            }
        }

        public override void Retry(RetryResult result)
        {
            this.User.ContactList.RetryGetContactsInfo(result);
        }

        public override bool LocalCacheHit
        {
            get
            {
                return true;
            }
        }

        public override int TimeOut
        {
            get
            {
                return ContactInfoTimeOut;
            }
        }
        #endregion

        #region Methods
        public override bool Execute()
        {
            try
            {
                NotifyMessage("开始获取联系人详细信息");
                AsyncBizOperation getContactInfoCallBack = new AsyncBizOperation(this.User);
                getContactInfoCallBack.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
                getContactInfoCallBack.Successed += new EventHandler(op_Successed);

                // Created once and reused. The handlers call Set on it, so it has to exist before
                // the batch request starts.
                if (waitContactInfo == null)
                {
                    waitContactInfo = new AutoResetEvent(false);
                }

                this.User.ContactList.AsyncGetContactsInfoBatchAll(getContactInfoCallBack);
                // A timeout is reported as a login failure without an exception object. Execute
                // then returns whatever result currently holds.
                if (!waitContactInfo.WaitOne(TimeOut, false))
                {
                    NotifyLoginFailed(errorMessage, ExceptionType.CommonException, null);
                }

                NotifyMessage("获取联系人详细信息结束");
            }
            catch (ThreadAbortException e)
            {
                NotifyWarning(errorMessage, e);
            }
            catch (Exception)
            {
                // Any other exception is reported without passing the exception itself on.
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, null);
            }

            return result;
        }

        private void op_Successed(object sender, EventArgs e)
        {
            result = true;
            waitContactInfo.Set();
        }

        private void op_ImpsError(object sender, ImpsErrorEventArgs e)
        {
            // The error's exception is not forwarded. The failure is reported with null before
            // Execute is woken, and Execute then returns false.
            NotifyLoginFailed(errorMessage, ExceptionType.CommonException, null);
            result = false;
            waitContactInfo.Set();
        }

        public override void Cancel()
        {
            
        }

        public override void Dispose()
        {
            
        }

        public override void Clear()
        {
            
        }
        #endregion
    }
}
