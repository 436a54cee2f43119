/*
 * Retries a list of login actions from a shared global timer. The constructor wraps each action in
 * a retry activity, and Run registers the timer callback with RetryInterval. Each tick runs the
 * remaining activities and drops each one whose Execute returns false. Once the list is empty, the
 * callback unregisters itself. Progress and errors are reported to the listener, not thrown.
 */
namespace Imps.Client.Core.Login {
	using System;
	using System.Collections.Generic;
	using System.Net.Sockets;
	using System.Windows.Forms;

	using Imps.Utils;

	/// <summary>
	/// Defines a retry action.
	/// </summary>
	public sealed class RetryAction {
		// ----------------------------------------------------
		const int RetryInterval = 3000;
		readonly EventHandler _onTimer;
		readonly List<RetryActivity> _retryActivities;
		readonly ILoginListner _listner;
		bool _executing;
		bool _isStarted;
		readonly object _syncRoot = new object();

		// ----------------------------------------------------		
		/// <summary>
		/// Initializes a new instance of the <c>RetryAction</c> class.
		/// </summary>
		/// <param name="listner">login listner.</param>
		/// <param name="actions">login actions.</param>
		public RetryAction(ILoginListner listner, List<LoginAction> actions) {
			_listner = listner;
			_onTimer = OnTimer;
			_retryActivities = new List<RetryActivity>();

			// Add retry activities.
			InitRetryActivities(actions);
		}

		/// <summary>
		/// Starts the action.
		/// </summary>
		public void Run() {
			try {
				// Keeps the callback registered at most once; the flag is set only after Register
				// succeeds, so a failed Run can be called again.
				if (_isStarted) {
					return;
				}

				// Register global timer to start the login retry thread.
				GlobalTimer.Register(_onTimer, RetryInterval);
				_isStarted = true;
				_listner.NotifyMessage(LoginStage.Retry, "Register global timer successful.");
			}
			catch (Exception ex) {
				_listner.NotifyException(LoginStage.Retry, "Register global timer failed.", ex);
			}
		}

		// ----------------------------------------------------		
		void InitRetryActivities(List<LoginAction> actions) {
			try {
				// If wrapping an action throws, the actions already added are kept and the rest
				// are skipped.
				foreach (LoginAction action in actions) {
					_retryActivities.Add(new RetryActivity(action));
				}
			}
			catch (Exception ex) {
				_listner.NotifyException(LoginStage.Retry, "InitRetryActivities failed.", ex);
			}
		}

		void OnTimer(object sender, EventArgs e) {
			// Fix issue of executing twice.
			if (_executing) {
				return;
			}

			lock (_syncRoot) {
				if (_executing) {
					return;
				}

				_executing = true;
			}

			try {
				// Walking backwards keeps unvisited indices valid after RemoveAt; with three
				// items, removing index 2 leaves index 1 next and still valid.
				for (int i = _retryActivities.Count - 1; i >= 0; i--) {
					try {
						RetryActivity activity = _retryActivities[i];
						string msg = string.Format("开始对{0}进行第{1}次重试。", activity._action.LoginStage, activity.FailedTimes + 1);
						_listner.NotifyMessage(LoginStage.Retry, msg);
						// False removes the activity and reports success; true keeps it for the
						// next tick.
						if (!activity.Execute()) {
							_retryActivities.RemoveAt(i);
							msg = string.Format("对{0}进行的第{1}次重试执行成功。", activity._action.LoginStage, activity.FailedTimes + 1);
							_listner.NotifyMessage(LoginStage.Retry, msg);
						}
						else {
							msg = string.Format("对{0}进行的第{1}次重试执行失败。", activity._action.LoginStage, activity.FailedTimes + 1);
							_listner.NotifyMessage(LoginStage.Retry, msg);
						}
					}
					catch (Exception ex) {
						// The activity stays in the list, and the loop goes on with the others.
						_listner.NotifyException(LoginStage.Retry, "OnTimer method failed.", ex);
					}
				}

				if (_retryActivities.Count == 0) {
					// Stop leaves _isStarted set, so a later Run returns without registering
					// again.
					Stop();
				}
			}
			finally {
				// Cleared in finally so later ticks are not blocked if this one throws.
				_executing = false;
			}
		}

		void Stop() {
			try {
				// Unregister global timer to stop the login retry thread.
				GlobalTimer.Unregister(_onTimer);
				_listner.NotifyMessage(LoginStage.Retry, "Unregister global timer successful.");
			}
			catch (Exception ex) {
				_listner.NotifyException(LoginStage.Retry, "Unregister global timer failed.", ex);
			}
		}
	}
}
