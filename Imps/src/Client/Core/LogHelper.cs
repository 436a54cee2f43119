/*
 * Formats SIP messages, exceptions and ImpsError arguments as text and writes them through
 * ClientLogger.WriteGeneral with a title and a numeric level. The convenience methods use levels
 * 0, 10, 20 and 30 for info, warning, error and fatal. The SIP overloads without a level default
 * to 10, except the ACK timeout, which uses 20. The Build methods append into a caller's
 * StringBuilder and can be combined, as LogSendSipMessageFailed does.
 */
using System;
using System.Text;

using Imps.Client.Base;
using Imps.Client.Core;
using Imps.Client.Resource;
using Imps.Client.Utils;

namespace Imps.Client.Core
{
	internal static class LogHelper
	{
		#region LogSipMessage
		static public void LogSendSipMessageFailed(SipMessageBase sipMsg, string explain, Exception ex)
		{
			LogSendSipMessageFailed(sipMsg, explain, ex, 10);
		}
		
		/// <summary>
		/// The text holds the sent message and its parent chain, then a blank line. An explain
		/// section follows only when explain is non-empty, and an exception section only when ex is
		/// non-null.
		/// </summary>
		static public void LogSendSipMessageFailed(SipMessageBase sipMsg, string explain, Exception ex, int level)
		{
			StringBuilder builder = new StringBuilder();
			BuildLogTextForSent(builder, sipMsg);

			builder.AppendLine();
			builder.AppendLine();

			if(explain != null && explain.Length > 0)
			{
				builder.AppendLine("Failed Explain:");
				builder.AppendLine(explain);
				builder.AppendLine();
			}
			
			if(ex != null)
			{
				builder.AppendLine("Failed Exception:");
				BuildLogTextForException(builder, ex);
			}

			ClientLogger.WriteGeneral("发送 SipMessage 失败", builder.ToString(), level);
		}

		static public void LogWaitSipResponseTimeout(SipRequest sipReq)
		{
			LogWaitSipResponseTimeout(sipReq, 10);
		}

		static public void LogWaitSipAckTimeout(SipInviteResponse sipInviteResp)
		{
			LogWaitSipAckTimeout(sipInviteResp, 20);
		}

		static public void LogWaitSipResponseTimeout(SipRequest sipReq, int level)
		{
			StringBuilder builder = new StringBuilder();
			BuildLogTextForSent(builder, sipReq);
			ClientLogger.WriteGeneral("等待 SipResponse 超时", builder.ToString(), level);
		}
		
		/// <summary>
		/// The invite response is logged under the sent-message heading, because it is the message
		/// this side sent and is waiting on.
		/// </summary>
		static public void LogWaitSipAckTimeout(SipInviteResponse sipInviteResp, int level)
		{
			StringBuilder builder = new StringBuilder();
			BuildLogTextForSent(builder, sipInviteResp);
			ClientLogger.WriteGeneral("等待 SipInviteResponse 超时", builder.ToString(), level);
		}
		
		static public void LogReceivedSipMessage(SipMessageBase sipMsg)
		{
			LogReceivedSipMessage(sipMsg, 10);
		}

		static public void LogReceivedSipMessage(SipMessageBase sipMsg, int level)
		{
			StringBuilder builder = new StringBuilder();
			// The runtime type name is written, not the declared one, so subclasses can be told
			// apart in the log.
			builder.AppendLine(string.Format("Received {0}:", sipMsg.GetType().Name));
			BuildLogTextForReceived(builder, sipMsg);
			ClientLogger.WriteGeneral("接收到 SipMessage", builder.ToString(), level);
		}

		static public void LogImpsError(ImpsErrorEventArgs e)
		{
			StringBuilder builder = new StringBuilder();
			BuildLogTextForImpsError(builder, e);
			ClientLogger.WriteGeneral("ImpsError", builder.ToString(), 20);
		}
		#endregion

		#region
		static public void LogLine(string text, int level)
		{
			ClientLogger.WriteGeneral(text, string.Empty, level);
		}
		static public void LogInfo(string text)
		{
			ClientLogger.WriteGeneral(text, string.Empty, 0);
		}

		static public void LogWarning(string text)
		{
			ClientLogger.WriteGeneral(text, string.Empty, 10);
		}
		
		static public void LogError(string text)
		{
			ClientLogger.WriteGeneral(text, string.Empty, 20);
		}
		
		static public void LogFatalError(string text)
		{
			ClientLogger.WriteGeneral(text, string.Empty, 30);
		}

		static public void LogException(Exception ex)
		{
			// Writes the full ex.ToString(), which includes the stack trace and inner exceptions,
			// at error level 20.
			ClientLogger.WriteGeneral("Exception", ex.ToString(), 20);
		}
		
		static public void LogException(Exception ex, int level)
		{
			ClientLogger.WriteGeneral("Exception", ex.ToString(), level);
		}
		#endregion

		#region BuildLogText
		/// <summary>
		/// Recurses through Parent, appending each ancestor's message text under a Parent: heading.
		/// A message without a parent contributes only its own text.
		/// </summary>
		private static void InnerBuildLogTextForSipMessage(StringBuilder builder, SipMessageBase sipMsg)
		{
			builder.Append(sipMsg.Message.ToString());
			
			if(sipMsg.Parent != null)
			{
				builder.Append("\r\n\r\nParent:\r\n");
				InnerBuildLogTextForSipMessage(builder, sipMsg.Parent);
			}
		}
		
		static public void BuildLogTextForSent(StringBuilder builder, SipMessageBase sipMsg)
		{
			builder.Append("SipMessage to Send:\r\n");
			InnerBuildLogTextForSipMessage(builder, sipMsg);
		}

		static public void BuildLogTextForReceived(StringBuilder builder, SipMessageBase sipMsg)
		{
			builder.Append("SipMessage Received:\r\n");
			InnerBuildLogTextForSipMessage(builder, sipMsg);
		}

		static public void BuildLogTextForException(StringBuilder builder, Exception ex)
		{
			builder.Append(ex.ToString());
		}

		/// <summary>
		/// The sections are appended with no separators between them. Description is skipped when
		/// it is empty, and ErrorException, appended through its ToString, is skipped when it is
		/// null.
		/// </summary>
		static public void BuildLogTextForImpsError(StringBuilder builder, ImpsErrorEventArgs e)
		{
			builder.Append("Summary:");
			builder.Append(e.Summary);
			if(!string.IsNullOrEmpty(e.Description))
			{
				builder.Append("Description:");
				builder.Append(e.Description);
			}

			if(e.ErrorException != null)
			{
				builder.Append("ErrorException:");
				builder.Append(e.ErrorException);
			}
		}
		#endregion
	}
}
