/*
 * Runs the contact-list stage of login for one user. It first decides whether the locally cached
 * list can stand in. Otherwise it asks the user's contact list to fetch from the server and blocks
 * until a callback answers. Execute runs synchronously on the calling thread, and InnerExecute
 * starts the asynchronous fetch. The callbacks op_Successed and op_ImpsError write the shared
 * result flag and then signal waitContactList, which releases the waiting Execute. Execute reads
 * result only after that wait.
 */
using System;
using System.Threading;
using Imps.Client.Base;
using Imps.Client.Core.Login;
using Imps.Common;

namespace Imps.Client.Core
{
    public sealed class ContactListAction : LoginAction
    {
        /// <summary>
        /// 错误提示消息
        /// </summary>
        private const string errorMessage = "获取联系人相关信息出现错误";

        /// <summary>
        /// 响应等待锁
        /// </summary>
        private AutoResetEvent waitContactList;

        /// <summary>
        /// 操作完成状态
        /// </summary>
        private bool result = false;

        /// <summary>
        /// 是否通过了本地缓存检测
        /// </summary>
        private bool? IsLocalCacheValid = null;
        /// <summary>
        /// 对某一个用户执行初始化登录操作
        /// </summary>
        /// <param name="user"></param>
        public ContactListAction(User user, ILoginListner listener)
            :base(user, listener)
        {
        }

        /// <summary>
        /// 获取登录阶段
        /// </summary>
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.GetContactsList;
            }
        }

        /// <summary>
        /// 本地缓存是否通过检验
        /// </summary>
        public override bool LocalCacheHit
        {
            get
            {
                // The cache check runs once and is memoized in IsLocalCacheValid, so later reads
                // reuse it. A load that throws is recorded as false and not tried again.
                if (!this.IsLocalCacheValid.HasValue)
                {
                    try
                    {
                        NotifyMessage("开始加载联系人列表本地缓存");
                        this.IsLocalCacheValid = User.ContactList.IsLocalCacheHit;
                        NotifyMessage("加载联系人列表本地缓存结束");
                    }
                    catch (Exception ex)
                    {
                        this.NotifyException("加载联系人列表本地缓存过程中出现错误", ex);
                        this.IsLocalCacheValid = false;
                    }
                }
                // The presence defaults to the user's InitPresence. It is replaced by the last
                // presence only when that presence was recorded for this same user.
                MainPresence mainPresence = User.InitPresence;
                if (this.User._lastPresence != null && this.User._lastPresence.IsForCurrentUser(this.User))
                {
                    mainPresence = this.User._lastPresence._presence;
                }
                // With an OfflineLogin presence the stage always reports a cache hit, whatever the
                // cache check found.
                if (mainPresence == MainPresence.OfflineLogin)
                    return true;
                else
                    return this.IsLocalCacheValid.Value;

            }
        }

        /// <summary>
        /// 执行过程
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            try
            {
                // The fetch is skipped only when the local version is non-empty and equals the
                // contact version from the Reg2 result. For example, local "" against server "12"
                // fetches, and local "12" against "12" returns true at once.
                if (!string.IsNullOrEmpty(this.User.ContactList.Version) &&
                    string.Equals(User.ContactList.Version, this.User.Reg2Result.ContactVer))
                    return true;//如果版本一致，则无需再更新

                this.NotifyMessage("开始获取联系人相关信息");
                result = false;
                // The event is created lazily and reset before each attempt, so a signal left from
                // an earlier run cannot release this wait early.
                if (waitContactList == null)
                    waitContactList = new AutoResetEvent(false);
                waitContactList.Reset();
                InnerExecute(User);
                // On timeout a failure is reported, but result keeps the false set above, so
                // Execute returns false.
                if (!waitContactList.WaitOne(TimeOut, false))
                    NotifyLoginFailed("获取联系人相关信息超时", ExceptionType.SipCException, null);
                this.NotifyMessage("获取联系人相关信息结束");
            }
            catch (ThreadAbortException tex)
            {
                // A thread abort is reported only as a warning, and result is returned as it
                // stands.
                NotifyWarning(errorMessage, tex);
            }
            catch (Exception ex)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, ex);
            }
            return result;
        }

        /// <summary>
        /// 从服务器获取联系人列表
        /// </summary>
        /// <param name="state"></param>
        private void InnerExecute(object state)
        {
            try
            {
                // The state must be a User; any other object or null is thrown and handled by the
                // catch below.
                User user = state as User;
                if (user == null)
                    throw new NullReferenceException("state object should be User and can not be null");
                AsyncBizOperation op = new AsyncBizOperation(user);
                op.Successed += this.op_Successed;
                op.ImpsError += this.op_ImpsError;

                // The subscription expiry is set to 120 seconds before the request is started, so
                // the request picks it up.
                user.ContactList.SubscribeExpiredSeconds = 120;//默认的订阅时间为2分钟
                user.ContactList.AsyncGetContactList(op, true);
            }
            catch (Exception ex)
            {
                // If starting the fetch throws, the waiter is released immediately instead of
                // sitting out the full TimeOut.
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, ex);
                result = false;
                waitContactList.Set();
            }
        }

        /// <summary>
        /// Raised by the operation on a server error: it reports failure, stores false and releases
        /// Execute.
        /// </summary>
        private void op_ImpsError(object sender, ImpsErrorEventArgs e)
        {
            NotifyLoginFailed(errorMessage, ExceptionType.CommonException, null);
            result = false;
            waitContactList.Set();
        }

        /// <summary>
        /// Raised on success: result is stored before Set, so Execute reads true once it wakes.
        /// </summary>
        private void op_Successed(object sender, EventArgs e)
        {
            result = true;
            waitContactList.Set();
        }

        /// <summary>
        /// 取消
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// 对象销毁
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// 清空辅助变量
        /// </summary>
        public override void Clear()
        {
            // Clearing the stage clears the user's whole contact list.
            this.User.ContactList.Clear();
        }
    }
}
