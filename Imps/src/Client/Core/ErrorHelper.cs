/*
 * Routes failed SIP requests, error responses and exceptions to the log. When a message or error
 * argument is supplied, it also raises an ImpsError on the UI thread. The AsyncBizOperation is
 * notified in preference to the User; if both are null, or no message is given, only the log entry
 * is written.
 */
using System;
using Imps.Client.Base;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
	internal static class ErrorHelper
	{
		#region HandleSendRequestErrorAndTimeout
		/// <summary>
		/// Holds the request context until the request reports a send failure or a response
		/// timeout. The request's event subscriptions reference this object, and they are what keep
		/// it reachable once the constructor returns.
		/// </summary>
		class ErrorAndTimeoutWraper
		{
			string _errmsg;
			SipRequest _req;
			User _user;
			AsyncBizOperation _op;

			internal ErrorAndTimeoutWraper(SipRequest req, User user, AsyncBizOperation op, string errmsg)
			{
				this._errmsg = errmsg;
				this._req = req;
				this._user = user;
				this._op = op;

				req.SendMessageFailed += new EventHandler<FailedEventArgs>(req_SendMessageFailed);
				req.WaitResponseTimeout += new EventHandler(req_WaitResponseTimeout);
			}

			private void req_WaitResponseTimeout(object sender, EventArgs e)
			{
				LogHelper.LogWaitSipResponseTimeout(_req);

				DoFireImpsError();
			}

			private void req_SendMessageFailed(object sender, FailedEventArgs e)
			{
				LogHelper.LogSendSipMessageFailed(_req, e.Explain, e.FailedException);

				DoFireImpsError();
			}

			private void DoFireImpsError()
			{
				if(!string.IsNullOrEmpty(_errmsg))
				{
					if(_op != null)
					{
						_op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(_errmsg));
					}
					else if(_user != null)
					{
						_user.FireImpsErrorInUiThread(new ImpsErrorEventArgs(_errmsg));
					}
				}
			}
		}

		public static void HandleSendRequestErrorAndTimeout(SipRequest req)
		{
			// Passes no user, operation or message, so send failures and timeouts are only logged.
			HandleSendRequestErrorAndTimeout(req, null, null, null);
		}

		public static void HandleSendRequestErrorAndTimeout(SipRequest req, User user, AsyncBizOperation op, string errmsg) 
		{
			// Constructing the wrapper is enough, because its constructor attaches the handlers to
			// the request.
			ErrorAndTimeoutWraper h = new ErrorAndTimeoutWraper(req, user, op, errmsg);
		}
		#endregion

		public static void HandleReceivedErrorResponse(SipResponse resp)
		{
			HandleReceivedErrorResponse(resp, null, null, null);
		}
		
		public static void HandleReceivedErrorResponse(SipResponse resp, User user, AsyncBizOperation op, ImpsErrorEventArgs eaError) 
		{
			LogHelper.LogReceivedSipMessage(resp);
				
			if(eaError != null)
			{
				if(op != null)
				{
					op.FireImpsErrorInUiThread(eaError);
				}
				else if(user != null)
				{
					user.FireImpsErrorInUiThread(eaError);
				}
			}
		}

		public static void HandleException(System.Exception ex)
		{
			HandleException(ex, null, null, null);
		}
		
		public static void HandleException(System.Exception ex, User user, AsyncBizOperation op, ImpsErrorEventArgs eaError) 
		{
			LogHelper.LogException(ex);
				
			if(eaError != null)
			{
				if(op != null)
				{
					op.FireImpsErrorInUiThread(eaError);
				}
				else if(user != null)
				{
					user.FireImpsErrorInUiThread(eaError);
				}
			}
		}
	}
}
