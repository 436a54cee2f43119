/*
 * Runs the permission stage of login. The cache check loads stored permissions into the user's
 * PermissionManager, and a load without error counts as a hit. Execute skips the server when the
 * local permission version matches the Reg2 result. Otherwise it starts
 * PermissionManager.AsyncInitialize with an AsyncBizOperation and blocks on waitPermission. The
 * operation's success or error callback sets the shared result flag and signals that event.
 */
using System;
using System.Threading;
using Imps.Client.Base;
using Imps.Client.Core;
using Imps.Client.Core.Login;
using Imps.Utils;

namespace Imps.Client.Core
{
    public sealed class PermissionAction : LoginAction
    {
        /// <summary>
        /// 错误提示消息
        /// </summary>
        private const string errorMessage = "获取权限的时候发生错误";


        /// <summary>
        /// 是否通过本地缓存检查
        /// </summary>
        private bool? localCacheHit;

        /// <summary>
        /// 权限操作等待锁
        /// </summary>
        private AutoResetEvent waitPermission;

        /// <summary>
        /// 操作完成标志
        /// </summary>
        private bool result;

        /// <summary>
        /// 获取权限的Action
        /// </summary>
        /// <param name="user"></param>
        public PermissionAction(User user, ILoginListner listner)
            :base(user, listner)
        {
        }

        /// <summary>
        /// 登录的阶段
        /// </summary>
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.GetPermission;
            }
        }

        /// <summary>
        /// 本地缓存检查
        /// </summary>
        public override bool LocalCacheHit
        {
            get
            {
                // The load happens once, and the outcome is memoized in localCacheHit.
                if (!localCacheHit.HasValue)
                {
                    try
                    {
                        NotifyMessage("开始加载权限本地缓存");
                        this.User.PersistentManager.LoadPermissions(this.User.PermissionManager.InnerLoadXmlNode);
                        localCacheHit = true;
                        NotifyMessage("加载权限本地缓存结束");
                    }
                    catch (Exception ex)
                    {
                        // On a failed load the global permission is reset to null, so the failed
                        // load leaves none set, and the cache is marked as a miss.
                        this.User.PermissionManager.UserGlobalPermission = null;
                        localCacheHit = false;
                        NotifyException("加载权限本地缓存的时候发生错误", ex);
                    }
                }
                return localCacheHit.Value;
            }
        }

        /// <summary>
        /// 执行重试
        /// </summary>
        public override void Retry(RetryResult result)
        {
            // Retrying is handed to the permission manager's asynchronous retry, which gets the
            // caller's RetryResult.
            this.User.PermissionManager.AsyncRetry(result);
        }

        /// <summary>
        /// 执行登录操作
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            try
            {
                // The fetch is skipped only when the local permission version is non-empty and
                // equal to the server's PermissionVer. An empty local version always fetches.
                if (!string.IsNullOrEmpty(User.PermissionManager.PermissionVersion) &&
                  string.Equals(User.PermissionManager.PermissionVersion,this.User.Reg2Result.PermissionVer))
                    return true;//如果版本一致，则无需再更新
                result = false;
                NotifyMessage("开始从服务器获取权限信息");
                AsyncBizOperation op = new AsyncBizOperation(this.User);
                // Both handlers are attached before AsyncInitialize starts, so an early answer
                // still reaches them.
                op.Successed += new EventHandler(op_Successed);
                op.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
                if (waitPermission == null)
                    waitPermission = new AutoResetEvent(false);
                this.User.PermissionManager.AsyncInitialize(op,false);
                
                if (!waitPermission.WaitOne(TimeOut, false))
                {
                    // On timeout the handlers attached to op are removed before failure is
                    // reported. A late answer then cannot change result after Execute has returned
                    // false.
                    ReflectionHelper.ClearAllEvents(op);
                    NotifyLoginFailed(errorMessage, ExceptionType.CommonException, null);
                }
                NotifyMessage("从服务器获取权限信息结束");
            }
            catch (ThreadAbortException tex)
            {
                // A thread abort is only a warning here; the method still returns the current
                // result.
                NotifyWarning(errorMessage, tex);
            }
            catch (Exception ex)
            {
                NotifyLoginFailed(errorMessage, ExceptionType.CommonException, ex);
            }
            return result;
        }

        /// <summary>
        /// Server error callback: reports failure, stores false and wakes Execute.
        /// </summary>
        private void op_ImpsError(object sender, ImpsErrorEventArgs e)
        {
            NotifyLoginFailed(errorMessage, ExceptionType.CommonException, null);
            this.result = false;
            waitPermission.Set();
        }

        /// <summary>
        /// Success callback: result is set before the event, so Execute reads true.
        /// </summary>
        private void op_Successed(object sender, EventArgs e)
        {
            this.result = true;
            this.waitPermission.Set();
        }

        /// <summary>
        /// 取消操作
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
        /// 清除辅助变量
        /// </summary>
        public override void Clear()
        {
            User.PermissionManager.Clear();
        }
    }
}
