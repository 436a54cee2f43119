/*
 * Receives login messages, warnings, exceptions and failures, each tagged with its LoginStage.
 * Notifications can be suspended and resumed, and a login log string read back.
 */
using System;

namespace Imps.Client.Core
{
    public interface ILoginListner
    {
        void NotifyMessage(LoginStage stage, string message);

        void NotifyWarning(LoginStage stage, string message, Exception ex);

        void NotifyException(LoginStage stage, string message, Exception ex);

        void NotifyLoginFailed(LoginStage stage, string message, LoginException lEx);


        void SuspendNotify();
        void ResumeNotify();

        /// <summary>
        /// 获取登录时的日志字符串。
        /// </summary>
        string LoginLog { get; }
    }
}
