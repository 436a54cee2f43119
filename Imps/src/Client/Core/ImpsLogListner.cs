/*
 * Builds a plain-text login log for one user and mirrors each entry to ClientLogger, serving as
 * the listener for the login stages. The constructor writes a header with the client build, the
 * login identity, the operating system, the culture, the local network and the candidate
 * connection methods. Every later notification appends one timestamped entry. NotifyLoginFailed
 * also forwards the failure to the user's DoLoginFailed, and SuspendNotify and ResumeNotify switch
 * that forwarding between unconditional and a filtered subset.
 */
using System;
using System.Globalization;

using System.Text;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.Core
{
    public class ImpsLogListner : ILoginListner
    {
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private User curUser;
        /// <summary>
        /// This buffer only grows, since nothing here clears it, so LoginLog returns the header
        /// plus every entry so far.
        /// </summary>
        private StringBuilder loginLog = new StringBuilder();
        /// <summary>
        /// It is false by default, so failures are forwarded to the user unconditionally until
        /// SuspendNotify is called.
        /// </summary>
        private bool suspend;

        public string LoginLog
        {
            get { return loginLog.ToString(); }
        }

        public ImpsLogListner(User user)
        {
            if (user == null)
            {
                throw new NullReferenceException("user should not be null");
            }

            curUser = user;

            BuildLogHeader(user);
        }

        private void BuildLogHeader(User user)
        {
            string tmpString = string.Format("【飞信版本】：{0}(Build {1}) - {2}", 
                FixedClientSetting.Instance.Version,
                FixedClientSetting.Instance.BuildDate,
                FixedClientSetting.Instance.Branch);
            string tmpOS = Environment.OSVersion.ToString();
            string tmpCulture = CultureInfo.CurrentCulture.Name;

            loginLog.AppendFormat("{0}\r\n", tmpString);

            // The user is identified by Sid when it is positive, otherwise by mobile number, so an
            // account without an assigned Sid still gets an ID line.
            loginLog.AppendFormat(
                "{0}{1}\r\n",
                "【登录ID】：",
                user.Sid > 0 ? user.Sid.ToString() : user.MobileNo);

            loginLog.AppendFormat(
                "【操作系统】：{0} \r\n【默认语言】：{1}\r\n",
                tmpOS,
                tmpCulture);

            loginLog.AppendFormat(
                "【本机网络信息】：\r\n{0}\r\n",
                NetworkInfo.Instance.Network);

            // Each enabled method adds its own tab-indented line. The IE proxy note is only
            // appended to the HTTP proxy line, so it never appears when HTTP proxy use is off.
            // With no method enabled, the label stands alone.
            string networkConnMethods = "【候选连接方式】：";
            if(NetworkSetting.Instance.UseDirect)
            {
                networkConnMethods += "\r\n\t直接连接";
            }
            if(NetworkSetting.Instance.UseHttpProxy)
            {
                networkConnMethods += "\r\n\t通过HTTP代理连接";
                if(NetworkSetting.Instance.UseIeProxy)
                {
                    networkConnMethods += "且使用IE代理设置";
                }
            }

            loginLog.Append(networkConnMethods);
            loginLog.Append("\r\n-------------------------\r\n\r\n");
        }

        public void NotifyMessage(LoginStage stage, string message)
        {
            AppendLog(message);
            ClientLogger.WriteLogin(message, 0, string.Empty);
        }

        public void NotifyException(
            LoginStage stage, string message, Exception ex)
        {
            AppendLog(message, ex);
            ClientLogger.WriteLogin(
                message, 99, ex.ToString());
        }

        private void AppendLog(string message)
        {
            loginLog.AppendFormat("[{0}]-{1}\r\n",
                DateTime.Now.ToString(DateTimeFormat),
                message);
        }

        /// <summary>
        /// Writes the message line, then a tab-indented line holding the inner exception's message,
        /// or an empty indented line when there is no inner exception. The outer exception's full
        /// text reaches only ClientLogger, through the callers.
        /// </summary>
        private void AppendLog(string message, Exception ex)
        {
            loginLog.AppendFormat("[{0}]-{1}\r\n\t{2}\r\n",
                DateTime.Now.ToString(DateTimeFormat),
                message,
                ex.InnerException != null ? ex.InnerException.Message : string.Empty);
        }

        public void NotifyLoginFailed(
            LoginStage stage, string message, LoginException lEx)
        {
            // The catch-all keeps logging errors, or errors from the user's failure handling, from
            // propagating back into the login code that reported the failure.
            try
            {
                AppendLog(message, lEx);
                ClientLogger.WriteLoginFailed(message, lEx.ToString());

                // While suspended, only these failures reach DoLoginFailed: any SSI authentication
                // failure, a web failure whose PlainText is one of the three listed StringTable
                // messages, or a SIP-C failure whose inner SipCException has status 404. Every
                // other failure is logged but not forwarded.
                if (!suspend)
                {
                    curUser.DoLoginFailed(lEx);
                }
                else
                {
                    switch (lEx.ExType)
                    {
                        case ExceptionType.SSIAuthException:
                            curUser.DoLoginFailed(lEx);
                            break;
                        case ExceptionType.WebException:
                            if (lEx.PlainText == StringTable.MsgLoginServiceClosed
                                || lEx.PlainText == StringTable.User.MsgUnauthorization
                                || lEx.PlainText == StringTable.MsgLoginNotIicUser)
                            {
                                curUser.DoLoginFailed(lEx);
                            }
                            break;
                        case ExceptionType.SipCException:
                            SipCException scEx = lEx.InnerException as SipCException;
                            if (scEx != null)
                            {
                                int status = scEx.SipCStatusCode;
                                if (status == 404)
                                {
                                    curUser.DoLoginFailed(lEx);
                                }
                            }

                            break;
                    }
                }
            }
            catch { }
        }

        public void SuspendNotify()
        {
            suspend = true;
        }

        public void ResumeNotify()
        {
            suspend = false;
        }

        public void NotifyWarning(LoginStage stage, string message, Exception ex)
        {
            AppendLog(message, ex);

            ClientLogger.WriteLogin(message, 10, ex.ToString());
        }
    }
}
