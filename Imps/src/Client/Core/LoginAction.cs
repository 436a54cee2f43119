/*
 * Defines the shared base for each login step and one concrete step that fetches offline messages.
 * Subclasses report their stage and whether they can run from local cache, and they implement
 * Execute, Cancel, Clear and Dispose. The base class supplies the user, notify helpers that go
 * through the listener, URI persistence, XML response parsing and a priority order. That order is
 * used to sort the steps deferred until after login. GetOfflineMessageAction sends one request and
 * blocks on an AutoResetEvent until its response, failure or timeout handler sets the result and
 * releases the wait.
 */
using System;
using Imps.Client.Base;
using System.IO;
using System.Xml;
using System.Net;
using System.Text;
using Imps.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Imps.Client.Core
{
	/// <summary>
	/// 抽象登录动作。
	/// </summary>
	public abstract class LoginAction : IDisposable, IComparable<LoginAction>
	{
		/// <summary>
		/// 90000 ms is 90 seconds; TimeOut returns this unless a subclass overrides it, and
		/// GetOfflineMessageAction waits this long for its response.
		/// </summary>
		private const int DEFAULT_TIMEOUT = 90000; //登录动作的默认超时时间，单位：毫秒
		protected const int SipcTransActionTimeout = 90; //SIPC请求发送的超时时间，单位：秒
		private const int MAX_GROUP_COUNT = 16; //个人分组最大值
		/// <summary>
		/// 180000 ms is three minutes.
		/// </summary>
		protected const int SubscribeTimeOut = 180000; //订阅超时时间，单位：毫秒
		private User _user; //用户
        private ILoginListner listener;  //监听
		/// <summary>
		/// Built once per process; CompareTo uses each stage's index in this list, so earlier
		/// entries sort first.
		/// </summary>
		private static readonly ReadOnlyCollection<LoginStage> _postActionPriorityList = CreatePostActionPriorityList();

		/// <summary>
		/// 获得登录阶段。
		/// </summary>
		/// <value>获得当前对象表示的控制器对象表示的登录阶段。</value>
		public abstract LoginStage LoginStage
		{
			get;
		}

		/// <summary>
		/// 获取一个值，该值指示是否支持离线登录。
		/// </summary>
		/// <returns>如果命中则为<c>true</c>，否则为<c>false</c>。</returns>
		public abstract bool LocalCacheHit
		{
			get;
		}

		/// <summary>
		/// 执行当前登录动作。
		/// </summary>
		/// <returns>如果成功则为<c>true</c>，否则为<c>false</c>。</returns>
		public abstract bool Execute();

		/// <summary>
		/// 取消当前登录动作。
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// 释放对象资源。
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// 清空对象。
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// 执行登录后动作。
		/// </summary>
		/// <returns>如果成功则为<c>true</c>，否则为<c>false</c>。</returns>
		public virtual bool PostLoginExecute()
		{
			// By default the deferred post-login run simply repeats Execute; DoLogin calls this
			// only after the user reaches Logon.
			return Execute();
		}
		/// <summary>
		/// "创建登录后操作优先级"的列表
		/// </summary>
		private static ReadOnlyCollection<LoginStage> CreatePostActionPriorityList()
		{
			// The index in this list is the priority. A stage absent from it, such as
			// ConnectToSipc, gets index -1 and sorts before every listed stage.
			return new List<LoginStage>()
			{
				LoginStage.GetContactsList,
				LoginStage.GetPermission,
				LoginStage.SubscribePresence,
				LoginStage.RetrivePersonalInfo,
				LoginStage.GetContactsInfo,
				LoginStage.GetOfflineMessage,
				LoginStage.RetriveSystemConfig,
				LoginStage.RetriveUri,
				LoginStage.DownloadPortrait,
                LoginStage.GetMobilEmailInfo,
                LoginStage.GetScore

			}.AsReadOnly();
		}

		/// <summary>
		/// 获取当前登录用户的登录状态。
		/// </summary>
		protected MainPresence GetCurrentLoginPresence()
		{
			// Uses the user's initial presence unless a saved last presence exists and belongs to
			// this same user, in which case the saved presence wins.
			MainPresence presence = User.InitPresence;
			if (User._lastPresence != null && User._lastPresence.IsForCurrentUser(User))
            {
                presence = User._lastPresence._presence;
            }
			return presence;
		}
		/// <summary>
		/// 尝试次数
		/// </summary>
		protected int tryTimes = 2;

		/// <summary>
		/// 初始化<see cref="LoginAction" />的新实例。
		/// </summary>
		/// <param name="user">登录用户。</param>
		/// <param name="listener">监听器。</param>
        /// <exception cref="ArgumentNullException"><paramref name="user"/>为空引用。</exception>
        public LoginAction(User user, ILoginListner listener)
		{
			// A null user is rejected here because every helper dereferences User; a null listener
			// is accepted and just silences notifications.
			if (user == null)
				throw new ArgumentNullException("user should not be null reference!");

			this._user = user;
			this.listener = listener;
		}

		/// <summary>
		/// 获取登录用户。
		/// </summary>
		/// <value>获得当前对象在控制的登录用户。</value>
		protected User User
		{
			get
			{
				return this._user;
			}
		}

		/// <summary>
		/// 获取登录动作超时时间。
		/// </summary>
		/// <returns>超时时间，单位为毫秒。</returns>
		public virtual int TimeOut
		{
			get
			{
				return DEFAULT_TIMEOUT;
			}
		}
		/// <summary>
		/// Retry操作结果,默认情况下为成功(为了兼容NavAction的校正时间操作)
		/// </summary>
		/// <param name="result"></param>
		public virtual void Retry(Login.RetryResult result)
		{
			// The base retry reports immediate success, so only subclasses that override it do
			// real retry work.
			result.IsCompleted = true;
			result.IsSucceed = true;
		}


		/// <summary>
		/// 保存当前用户的Uri（SID）
		/// </summary>
		protected void SaveUri()
		{
			PersistentDelegate action = null;
			// Persisted user info is written only for a valid Uri, but the mobile-number mapping
			// below is updated either way.
			if (User.Uri.IsValid)
			{
                //保存SID
                IPersistentManager pm = User.PersistentManager;
				if (action == null)
				{
					// The persistence manager supplies the node. The uri attribute goes on its
					// parent, created when absent and overwritten otherwise, and the personal info
					// is then serialized into the node itself.
					action = delegate(XmlNode node)
					{
                        #region uri属性
                        //保存uri属性
                        XmlNode parent = node.ParentNode;
                        if (parent != null)
						{
							if (parent.Attributes["uri"] != null)
							{
                                parent.Attributes["uri"].Value = User.Uri.ToString();
							}
							else
							{
								XmlAttribute uri = parent.OwnerDocument.CreateAttribute("uri");
                                uri.Value = User.Uri.ToString();
								parent.Attributes.SetNamedItem(uri);
							}
						}
						#endregion
						User.PersonalInfo.SaveToXmlNode(node);
					};
				}
				pm.SaveUserInfo(action);
			}

            if (!string.IsNullOrEmpty(User.MobileNo))
            {
                // The accounts file is saved only when AddUpdateAccountMappingElement returns
                // true.
                if (UserAccounts.AddUpdateAccountMappingElement(User.MobileNo, User.Sid))
                    UserAccounts.SaveToLocal();
            }
		}
		/// <summary>
		/// 重置当前账户的Uri
		/// </summary>
		protected void ClearUri()
		{
			try
			{
				// Removes the stored mobile-to-SID mapping, then resets Uri to empty and Sid to 0.
				// Any exception is reported to the listener with an empty message instead of
				// propagating.
				if (UserAccounts.EraseMappedSid(User.MobileNo))
					UserAccounts.SaveToLocal();
				User.Uri = new IicUri(String.Empty);
				User.Sid = 0;
			}
			catch (Exception ex)
			{
				NotifyException(String.Empty, ex);
			}
		}


		/// <summary>
		/// 向用户界面输出执行情况。
		/// </summary>
		/// <param name="message">输出的信息。</param>
		protected void NotifyMessage( string message )
		{
            try
            {
                // Each notify helper tolerates a missing listener and swallows anything the
                // listener throws, so a failing UI callback cannot abort a login step.
                if( this.listener != null )
                {
                    this.listener.NotifyMessage( this.LoginStage, message );
                }
            }
            catch { }
		}

		/// <summary>
		/// 向用户界面输出致命异常。
		/// </summary>
		/// <param name="message">输出的消息。</param>
		/// <param name="ex">当前捕捉的异常。</param>
        protected void NotifyException(string message, Exception ex)
        {
            try
            {
                if (this.listener != null)
                {
                    this.listener.NotifyException(this.LoginStage, message, ex);
                }
            }
            catch { }
        }

        /// <summary>
        /// 向用户界面输出异常。
        /// </summary>
        /// <param name="message">输出的消息。</param>
        /// <param name="ex">当前捕捉的异常。</param>
        protected void NotifyWarning(string message, Exception ex)
        {
            try
            {
                if (this.listener != null)
                {
                    this.listener.NotifyWarning(this.LoginStage, message, ex);
                }
            }
            catch { }
        }

		/// <summary>
		/// 将网页响应转换为XML文档。
		/// </summary>
		/// <param name="response">原始响应。</param>
		/// <returns>Xml文档。</returns>
		protected static XmlDocument GetResponseDOM(HttpWebResponse response)
		{
			try
			{
				string xmlStream;

				// The body is decoded as UTF-8 whatever charset the response declares.
				using (Stream stream = response.GetResponseStream())
				using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
				{
					xmlStream = sr.ReadToEnd();
				}

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlStream);
				return doc;
			}
			catch
			{
				// Any read or parse failure yields null, which GetResultCode turns into an empty
				// string.
				return null;
			}
		}

		/// <summary>
		/// 从Xml文档中读取状态码。
		/// </summary>
		/// <param name="xmlDocument">Xml文档。</param>
		/// <returns>状态码。</returns>
		protected static string GetResultCode(XmlDocument xmlDocument)
		{
			if (xmlDocument == null) return string.Empty;

			// Reads the status-code attribute of the root results element. For example, <results
			// status-code="200"/> gives "200", and a missing attribute gives an empty string.
			XmlNode statusCodeNode = xmlDocument.SelectSingleNode("results/@status-code");
			if (statusCodeNode != null) 
				return statusCodeNode.Value;
			return string.Empty;
		}

		/// <summary>
		/// 向用户界面输出登录不成功的异常。
		/// </summary>
		/// <param name="message">输出的消息。</param>
		/// <param name="ex">当前捕获的异常。</param>
        protected void NotifyLoginFailed(string message, LoginException ex)
        {
            try
            {
                // While the user is still logging in, the failure goes to the listener as a login
                // failure; in any other state it is passed on as a plain exception notification.
                if (User.Status == UserAccountStatus.Loginning)
                {
                    if (this.listener != null)
                    {
                        this.listener.NotifyLoginFailed(this.LoginStage, message, ex);
                    }

                }
                else
                {
                    this.NotifyException(message, ex);
                }
            }
            catch { }
        }

		/// <summary>
		/// 向用户界面输出登录不成功的异常。
		/// </summary>
		/// <param name="message">输出的消息。</param>
		/// <param name="type">异常类型。</param>
		/// <param name="ex">当前捕获的异常。</param>
		protected void NotifyLoginFailed(string message, ExceptionType type, Exception ex)
		{
			// Wraps the cause in a LoginException tagged with this action's stage and the given
			// type before routing it.
			LoginException net = new LoginException(message, ex);
			net.Stage = LoginStage;
			net.ExType = type;

			NotifyLoginFailed(message, net);
		}

		#region IComparable<LoginAction> 成员

		/// <summary>
		/// 比较两个登录动作的优先级。
		/// </summary>
		/// <param name="other">比较的对象。</param>
		/// <returns>结果。</returns>
		public int CompareTo(LoginAction other)
		{
			// Subtracts the two priority-list indices. For example, GetContactsList (0) against
			// GetPermission (1) gives -1, so GetContactsList sorts first; the same stage gives 0.
			return _postActionPriorityList.IndexOf(LoginStage) - _postActionPriorityList.IndexOf(other.LoginStage);
		}

		#endregion
	}

	/// <summary>
	/// 获取离线消息action
	/// </summary>
	public sealed class GetOfflineMessageAction : LoginAction
	{
		const string errorMessage = "获取离线消息出现错误";

		/// <summary>
		/// 指示获取离线消息的结果
		/// </summary>
		private bool result = false;

		/// <summary>
		/// 等待离线消息通知线程
		/// </summary>
		private System.Threading.AutoResetEvent waitOfflineMsg;

		/// <summary>
		/// 请求重试时间
		/// </summary>
		private int retryTime = 3;

		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="user"></param>
		public GetOfflineMessageAction( User user, ILoginListner listener ) : base( user, listener )
		{

		}

		public override LoginStage LoginStage
		{
			get
			{
				return LoginStage.GetOfflineMessage;
			}
		}

		public override bool LocalCacheHit
		{
			get
			{
				// Returning true makes DoLogin defer this action to the post-login phase and keeps
				// offline login from reporting it as a failure.
				return true;
			}
		}

		/// <summary>
		/// 执行登录操作
		/// </summary>
		/// <returns></returns>
		public override bool Execute()
		{
			try
			{
				this.NotifyMessage( "开始获取离线消息" );

				// Reset here so that a value left from an earlier run is not returned.
				this.result = false;

				SipRequest request = User.CreateSipRequest( "S" );
				request.Message.AddHeader( new Imps.Base.Sipc.SipcEventHeader( "GetOfflineMessages" ) );
				request.RetryTimes = retryTime;
				request.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>( req_FinalResponseReceived );
				request.SendMessageFailed += new EventHandler<FailedEventArgs>( req_SendMessageFailed );
				request.WaitResponseTimeout += new EventHandler( req_WaitResponseTimeout );

				// The event is created once and reused across runs. It starts unsignalled, so
				// WaitOne blocks until a handler calls Set or the timeout elapses.
				if( this.waitOfflineMsg == null )
				{
					this.waitOfflineMsg = new System.Threading.AutoResetEvent( false );
				}

				User.SendSipMessage( request );
				// Blocks the login thread for up to TimeOut (90000 ms); if no handler fires in
				// that time, result stays false.
				waitOfflineMsg.WaitOne( TimeOut, false );

				this.NotifyMessage( "获取离线消息结束" );
			}
			catch ( Exception ex )
			{
				this.NotifyException( errorMessage, ex );
			}


			return result;
                
		}

		void req_WaitResponseTimeout( object sender, EventArgs e )
		{
			// Each failure handler stores false before calling Set, so Execute reads the final
			// value when it wakes.
			this.NotifyException( errorMessage, new SipCException( 901, errorMessage ) );
			result = false;
			waitOfflineMsg.Set();
		}

		void req_SendMessageFailed( object sender, FailedEventArgs e )
		{
			this.NotifyException( errorMessage, new SipCException( 900, errorMessage ) );
			result = false;
			waitOfflineMsg.Set();
		}

		void req_FinalResponseReceived( object sender, SipResponseReceivedEventArgs e )
		{
			SipResponse response = e.Response;
			try
			{
				int code = response.Message.StatusCode;
				// Only status 200 counts as success; any other code is reported with that code
				// attached.
				if( code == 200 )
				{
					result = true;
					waitOfflineMsg.Set();
				}
				else
				{
					NotifyException( errorMessage, new SipCException( response.Message.StatusCode, errorMessage ) );
					result = false;
					waitOfflineMsg.Set();
				}
			}
			catch ( Exception ex )
			{
				// An error while reading the response still releases the waiting thread, so
				// Execute does not sit out the full timeout.
				NotifyException( errorMessage, ex );
				result = false;
				waitOfflineMsg.Set();
			}
		}


		#region 抽象方法定义
		/// <summary>
		/// Cancel, Dispose and Clear have no work in this action.
		/// </summary>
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
