/*
 * Wraps a received request or response as event arguments; the public field is set by the
 * one-argument constructor and stays null otherwise.
 */
using System;

namespace Imps.Base.Sipc
{
	public class SipcRequestReceivedEventArgs : EventArgs
	{
		public SipcRequest Request;
		public SipcRequestReceivedEventArgs() { }
		public SipcRequestReceivedEventArgs(SipcRequest request)
		{
			this.Request = request;
		}
	}

	public class SipcResponseReceivedEventArgs : EventArgs
	{
		public SipcResponse Response;
		public SipcResponseReceivedEventArgs() { }
		public SipcResponseReceivedEventArgs(SipcResponse response)
		{
			this.Response = response;
		}
	}
}
