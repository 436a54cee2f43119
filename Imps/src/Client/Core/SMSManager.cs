/*
 * Sends a text message to a contact or personal group over the user's SIP connection and then
 * records it in message history. AsyncSendSMS builds the request, picks an event header, wires the
 * result callbacks to the optional operation object and sends the request. SaveSMSMessage resolves
 * a display name and writes the message only when history saving is enabled.
 */
using System;
using System.Collections.Generic;
using Imps.Client.Base;
using Imps.Common;
using Imps.Client.Core.History;
using Imps.Client.Utils;
using Imps.Client.Core.Login;

namespace Imps.Client.Core
{
	public class SMSManager
	{
		public static void AsyncSendSMS(User Owner,string uri,string content,AsyncBizOperation op)
		{
			SipRequest msg = (SipRequest)Owner.CreateSipRequest("M", Owner.SipConnection.NextCallId(), 1);
			msg.Message.AddHeader(new Imps.Base.Sipc.SipcToHeader(uri));
			IicUri target = new IicUri(uri);
			// Two choices give four event names. With long SMS enabled, a contact gets SendCatSMS
			// and a group gets PGSendCatSMS; otherwise they get SendSMS or PGSendSMS.
			if (Owner.Configuration.UserSetting.LongSmsSetting == LongSMSSetting.Enable)
			{
				if (target.Type != IicUriType.PersonalGroup)
					msg.Message.AddHeader(new Imps.Base.Sipc.SipcEventHeader("SendCatSMS"));
				else
					msg.Message.AddHeader(new Imps.Base.Sipc.SipcEventHeader("PGSendCatSMS"));

			}
			else
			{
				if (target.Type != IicUriType.PersonalGroup)
					msg.Message.AddHeader(new Imps.Base.Sipc.SipcEventHeader("SendSMS"));
				else
					msg.Message.AddHeader(new Imps.Base.Sipc.SipcEventHeader("PGSendSMS"));

			}
			msg.Message.Body = content;
			msg.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
			{
				SipResponse response = e.Response;
				if (op != null)
				{
					// A code above 299 counts as failure: the content is handed back through
					// ContextForBiz and nothing is saved. When op is null no status check is made,
					// so any final response leads to a save.
					if (response.Message.StatusCode > 299)
					{
						op.ContextForBiz = content; //传递短信内容到回调函数
						op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(ConversationManager.GetSendMessageErrorDes(e, false), response.Message.StatusCode.ToString())); //发送失败
						return;
					}
					else
					{
						op.FireSuccessedInUiThread(EventArgs.Empty);
					}
				}

				SaveSMSMessage(Owner,uri, content, response);
			};
			// Send failure and timeout report an error with null arguments and save nothing.
			msg.SendMessageFailed += delegate(object param0, FailedEventArgs param1)
			{
				if (op != null)
					op.FireImpsErrorInUiThread(null);
			}
			;
			msg.WaitResponseTimeout += delegate
			{
				if (op != null)
					op.FireImpsErrorInUiThread(null);
			};
			ErrorHelper.HandleSendRequestErrorAndTimeout(msg);
			Owner.SendSipMessage(msg);
		}


		private static void SaveSMSMessage(User Owner, string uri, string content, SipResponse response)
		{
			try
			{
				if (Owner.Configuration.UserSetting.ConversationSetting.SaveMessages)
				{
					DateTime time = DateTime.Now;
					string messageId = null;
					try
					{
						// A Date header that does not parse leaves time as DateTime.MinValue,
						// because TryParse writes its out value even on failure; with no header
						// the current local time is kept.
						if (response.Message.DateHeader != null)
						{
							DateTime.TryParse(response.Message.DateHeader.Value, out time);
						}
					}
					catch { }
					if (response.Message.MessageIDHeader != null)
					{
						messageId = response.Message.MessageIDHeader.Value;
					}
					IicUri target = new IicUri(uri);
					string name = string.Empty;
					PlayerType type = PlayerType.Contact;
					// The name is the owner's nickname when sending to self, otherwise the
					// contact's display name or the group's name; an empty name means nothing is
					// saved.
					if (uri == Owner.Uri.Raw)
					{
						name = Owner.Nickname;
					}
					else
					{
						if (target.Type != IicUriType.PersonalGroup)
						{
							Contact contact = Owner.ContactList.FindContact(uri);
							if (contact != null)
								name = contact.DisplayName;
						}
						else
						{
							type = PlayerType.Group;
							PersonalGroup group = Owner.PersonalGroups[uri];
							if (group != null)
								name = group.GroupInfo.Name.Value;
						}
					}
					if (!string.IsNullOrEmpty(name))
					{
						IHistoryManager manager = Owner.HistoryManager;
						Player fromPlayer = new Player(Owner.Uri.Raw, Owner.Nickname, PlayerType.User);
						List<Player> toPlayers = new List<Player>();
						toPlayers.Add(new Player(uri, name, type));
						IMessage message = new InstantMessage(messageId, fromPlayer, content, toPlayers.ToArray());
						message.Type = MessageType.ForceSMS;
						message.Time = time;
						manager.SaveMessage(message);
					}

				}
			}
			catch (Exception exp)
			{
				// Any error while saving is logged and not rethrown, so history problems do not
				// reach the send callbacks.
				ClientLogger.WriteException(exp);
			}
		}
	}
}
