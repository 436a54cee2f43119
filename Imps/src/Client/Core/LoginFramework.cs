/*
 * Runs the login sequence for one user as an ordered list of LoginAction steps. Login picks
 * offline or normal mode from the current presence. InitActions rebuilds the step list on every
 * call and, in normal mode, keeps the SipC tunnel step so that CheckConnectionState can test it
 * after each step. Normal login runs the network steps and retries the whole list once if the user
 * is not logged on. It then runs the deferred cache-capable steps in priority order and saves
 * configuration. Offline login executes no steps and only reports those that cannot work from
 * local cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Imps.Client.Core.Login;
using Imps.Common;
using Imps.Client.Resource;
using Imps.Client.Utils;
using System.Threading;


namespace Imps.Client.Core
{
	/// <summary>
	/// 登录框架类。
	/// </summary>
	public sealed class LoginFramework
	{
		private ILoginListner _listener;		///< 登录监听器。
		/// <summary>
		/// Rebuilt by InitActions; an entry is null only if GetAction is asked for a stage it does
		/// not handle.
		/// </summary>
		private List<LoginAction> actions = new List<LoginAction>();	///< 需要自动登陆的LoginAction列表
		private User _user;	///< 登录的Fetion用户。
        /// <summary>
        /// Set by InitActions in normal mode only; CheckConnectionState ignores it in offline mode.
        /// </summary>
        private SipCTunnelAction sipcTunnelAction;


		/// <summary>
		/// 初始化 <see cref="LoginFramework"/> 类的新实例。
		/// </summary>
		/// <param name="user">需要登录的用户。</param>
		/// <exception cref="System.NullReferenceException">user为空引用。</exception>
		internal LoginFramework(User user)
		{
			if (user == null)
				throw new NullReferenceException("user should not be null!");
			
			this._user = user;

			// Cleared here and set to true only when DoLogin starts its second pass.
			_user.IsRetryPreLoggin = false;

			// Every action built by GetAction receives this same listener, and the user keeps a
			// reference to it too.
			_listener = new ImpsLogListner(_user);
			_user.LoginListner = _listener;
		}

		/// <summary>
		/// 执行登录。
		/// </summary>
		public void Login()
		{
			//登陆顺序中出现的错误使用 UserAccountStatus 中的 Last*Error 来报告。
			_user.LoginStep = StringTable.User.StepSigning;

			try
			{
				// The mode is chosen once here; InitActions reads the presence again to decide
				// which steps to include.
				if (GetCurrentLoginPresence() == MainPresence.OfflineLogin)
				{
					Trace.WriteLine("Offline login.");
					DoOfflineLogin();
				}
				else
				{
					Trace.WriteLine("Normal login.");
					DoLogin();
				}
			}
			catch (ThreadAbortException e)
			{
				ClientLogger.WriteGeneral("登录线程被终止", e.ToString(), LogCodeType.DataAccess);
			}

			catch (Exception ex)
			{
				_listener.NotifyException(LoginStage.Unknown, "执行登录操作过程中出现错误", ex);
			}
		}

		/// <summary>
		/// 检查连接状态。
		/// </summary>
		private void CheckConnectionState()
		{
			// Offline mode has no tunnel to check. Otherwise a missing or broken tunnel throws,
			// and DoLogin catches that to stop its step loop.
			if( GetCurrentLoginPresence() == MainPresence.OfflineLogin )
				return;

			if( sipcTunnelAction == null || sipcTunnelAction.ConnectionBroken )
			{
				throw new Exception( "SipC连接已断开" );
			}
		}

		/// <summary>
		/// 清空登录操作。
		/// </summary>
		private void ClearActions()
		{
			if (actions == null)
				return;

			foreach (LoginAction act in actions)
			{
				if (act != null)
					act.Clear();
			}
		}

		/// <summary>
		/// 执行离线登录。
		/// </summary>
		private void DoOfflineLogin()
		{
			InitActions();
			_listener.ResumeNotify();
			long sid = _user.Sid;
			// A user with no positive Sid takes the value mapped to its mobile number; for
			// example, Sid 0 with a known mobile number gets the mapped SID.
			if (sid <= 0 && !String.IsNullOrEmpty(_user.MobileNo))
				sid = UserAccounts.GetMappedSid(_user.MobileNo);
			// Only execute login actions which support local cache hit.
			for (int i = 0; i < actions.Count; i++)
			{
				_user.Sid = sid;
				// No action is executed here. Each action that cannot run from local cache only
				// triggers a failure notice naming its stage, and the user is then marked as
				// offline-logged-on anyway.
				if (!actions[i].LocalCacheHit)
				{
					_listener.NotifyLoginFailed(LoginStage.Unknown, string.Format("离线登录失败, {0}", actions[i].LoginStage), new LoginException("离线登录失败"));
				}
			}
			_user.Status = UserAccountStatus.OfflineLogon;
			_user.Presence.RealValue = (int)MainPresence.OfflineLogin;
			UserAccounts.TrySaveLastestAccount(true);
		}

		/// <summary>
		/// 执行登录操作。
		/// </summary>
		private void DoLogin()
		{
			InitActions();
			List<LoginAction> postActions = new List<LoginAction>();
			// Notifications are held back during the first pass and resumed after it.
			_listener.SuspendNotify();
			for (int i = 0; i < actions.Count; i++)
			{
				// First pass: cache-capable actions are only collected for later. The others run
				// in list order until one returns false or the connection is found broken.
				if (actions[i].LocalCacheHit)
				{
					postActions.Add(actions[i]);
				}
				else
				{
					if (!actions[i].Execute())
					{
						break;
					}
					//可能由于网络原因导致连接中断
					try
					{
						CheckConnectionState();
					}
					catch (Exception)
					{
						break;
					}
				}
			}

			System.Threading.Thread.Sleep(1000);
			_listener.ResumeNotify();

			// If the first pass did not leave the status at Logon, the list is rebuilt with new
			// instances. Every step, cache-capable ones included, then runs again in order.
			if (_user.Status != UserAccountStatus.Logon)
			{
				_listener.NotifyMessage(LoginStage.Unknown, "首次登录失败，开始执行重试。");
				_user.Status = UserAccountStatus.Loginning;
				_user.IsRetryPreLoggin = true;
				InitActions();
				if (_user.Status != UserAccountStatus.Logon)
				{
					for (int i = 0; i < actions.Count; i++)
					{
						if (!actions[i].Execute())
						{
							//登陆过程中，在下面的语句break;不能丢弃User的配置文件，让
							//user离线登陆正常上线。
							break;
						}
						//可能由于网络原因导致连接中断
						try
						{
							CheckConnectionState();
						}
						catch (Exception)
						{
							break;
						}
					}
				}
			}

			if (_user.Status == UserAccountStatus.Logon)
			{
				#region 正常登陆完毕
				{
					// postActions still holds the first-pass instances. Sort uses
					// LoginAction.CompareTo, so GetContactsList runs before GetOfflineMessage, and
					// the loop stops as soon as the user leaves Logon.
					postActions.Sort();
					for (int i = 0; i < postActions.Count; i++)
					{
						if (_user.Status != UserAccountStatus.Logon)
						{
							break;
						}
						postActions[i].PostLoginExecute();
					}
				}
				#endregion
			}
			// Configuration is saved whether or not login succeeded.
			_user.Configuration.SaveAll();
			try
			{
				GC.Collect();
			}
			catch { }
			//重试预登录
			try
			{
				if (_user.Status == UserAccountStatus.Logon)
				{
					// RetryAction gets the same deferred actions, and only after a successful
					// login; any exception from it is ignored.
					new RetryAction(_listener,postActions).Run();
				}
			}
			catch { } 
		}

		public static MainPresence GetCurrentLoginPresence(User user)
		{
			MainPresence presence = user.InitPresence;
			if (user._lastPresence != null && user._lastPresence.IsForCurrentUser(user))
			{
				presence = user._lastPresence._presence;
			}
			return presence;
		}

		private MainPresence GetCurrentLoginPresence()
		{
			return GetCurrentLoginPresence(_user);
		}

		/// <summary>
		/// 初始化可用登录动作。
		/// </summary>
		private void InitActions()
		{
			// The order of adding is the order of execution. Personal info comes before score and
			// mobile mail info, and the SSI, tunnel and presence-change steps are added only in
			// normal mode. The Uri step is added only in offline mode.
			actions.Clear();
			actions.Add(GetAction(LoginStage.RetriveSystemConfig));
			if (GetCurrentLoginPresence() != MainPresence.OfflineLogin)
			{
				actions.Add(GetAction(LoginStage.LoginToSSIPortal));
				sipcTunnelAction = (SipCTunnelAction)GetAction(LoginStage.ConnectToSipc);
				actions.Add(sipcTunnelAction);
			}
			if (GetCurrentLoginPresence() == MainPresence.OfflineLogin)
				actions.Add(GetAction(LoginStage.RetriveUri));
			actions.Add(GetAction(LoginStage.RetrivePersonalInfo));
            actions.Add(GetAction(LoginStage.GetScore)); //积分 加入到基本信息之后，因为需要手机号
            actions.Add(GetAction(LoginStage.GetMobilEmailInfo)); //获取手机邮箱信息 加入到基本信息之后，因为需要手机号
			actions.Add(GetAction(LoginStage.GetContactsList));
			actions.Add(GetAction(LoginStage.GetPermission));
			if (GetCurrentLoginPresence() != MainPresence.OfflineLogin)
				actions.Add(GetAction(LoginStage.ChangePresence));
			actions.Add(GetAction(LoginStage.SubscribePresence));
			actions.Add(GetAction(LoginStage.GetContactsInfo));
			actions.Add(GetAction(LoginStage.GetOfflineMessage));
			actions.Add(GetAction(LoginStage.DownloadPortrait));
			// The freshly built actions are cleared, then the account identity is copied back into
			// the user.
			ClearActions();
			RestoreUserAccountInfo();
		}

		private void RestoreUserAccountInfo()
		{
			// An account id that fails to parse as Int64 leaves Sid unchanged; any other account
			// type changes nothing.
			switch (_user.CurrentAccount.AccountType)
			{
				case UserAccounts.AccountType.SID:
					long sid;
					if (Int64.TryParse(_user.CurrentAccount.Id, out sid))
						_user.Sid = sid;
					break;
				case UserAccounts.AccountType.MobileNo:
					_user.PersonalInfo.MobileNo = _user.CurrentAccount.Id;
					break;
			}
		}

		private LoginAction GetAction(LoginStage stage)
		{
			// Each call builds a new instance; a stage missing from the switch returns null.
			LoginAction action = null;
			switch (stage)
			{
				case LoginStage.RetriveSystemConfig:
					action = new NavAction(_user, _listener);
					break;
				case LoginStage.LoginToSSIPortal:
					action = new SSIAuthAction(_user, _listener);
					break;
				case LoginStage.RetriveUri:
					action = new GetUriAction(_user, _listener);
					break;
				case LoginStage.ConnectToSipc:
					action = new SipCTunnelAction(_user, _listener);
					break;
				case LoginStage.SipcRegister:
					action = new SipCRegAction(_user, _listener);
					break;
				case LoginStage.RetrivePersonalInfo:
					action = new PersonalInfoAction(_user, _listener);
					break;
				case LoginStage.GetContactsList:
					action = new ContactListAction(_user, _listener);
					break;
				case LoginStage.GetPermission:
					action = new PermissionAction(_user, _listener);
					break;
				case LoginStage.ChangePresence:
					action = new ChangePresenceAction(_user, _listener);
					break;
				case LoginStage.SubscribePresence:
					action = new SubscribePresenceAction(_user, _listener);
					break;
				case LoginStage.GetContactsInfo:
					action = new ContactInfoCardAction(_user, _listener);
					break;
				case LoginStage.GetOfflineMessage:
					action = new GetOfflineMessageAction(_user, _listener);
					break;
				case LoginStage.DownloadPortrait:
					action = new PortraitAction(_user, _listener);
					break;
                case LoginStage.GetScore: //个人中心积分
                    action = new GetScoreAction(_user, _listener);
                    break;
                case LoginStage.GetMobilEmailInfo: //个人中心手机邮箱信息
                    action = new GetMobilMailInfoAction(_user, _listener);
                    break;
			}
			return action;
		}
	}
}
