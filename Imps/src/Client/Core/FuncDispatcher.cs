/*
 * Marshals delegates onto the UI thread through a registered main window. It uses
 * Control.BeginInvoke when a window handle exists and invokes directly on the calling thread
 * otherwise. SetMainWindow must run before calls are actually marshaled. The event-handler
 * overloads wrap the handler, so its null check runs at dispatch time.
 */
using System;
using System.Windows.Forms;

namespace Imps.Client.Core
{
	public static class FuncDispatcher
	{
		private static Control _mainWnd;

		public static void SetMainWindow(Control mainWnd)
		{
			_mainWnd = mainWnd;
		}

		//重载成不同参数类型的EventHandler
		public static void InvokeEventHandlerInUiThread(object sender, EventHandler handler, EventArgs e)
		{
			// Like the other two overloads, this passes no host, so dispatch always goes to the
			// main window or runs inline.
			InvokeDelegateInUiThread(null, new OnEventHandlerDelegate(OnEventHandler), new object[] {sender, handler, e});
		}

		public static void InvokeEventHandlerInUiThread<TEventArgs>(object sender, EventHandler<TEventArgs> handler, TEventArgs e) 
			where TEventArgs : EventArgs
		{
			InvokeDelegateInUiThread(null, new OnEventHandlerDelegate<TEventArgs>(OnEventHandler<TEventArgs>), new object[] { sender, handler, e });
		}

		//除了有些不规范的程序，建议尽量使用规范的 EventHandler 模式
		public static void InvokeRaiseEventMethodInUiThread<TEventArgs>(EventHandlerDelegate<TEventArgs> raiseMethod, TEventArgs e) where TEventArgs : EventArgs
		{
			InvokeDelegateInUiThread(null, raiseMethod, new object[] { e });
		}


		public static void InvokeDelegateInUiThread(Control host, Delegate method, params object[] args)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			Control host2;
			// A host without a created handle is skipped and the main window is used instead.
			if (host != null && host.IsHandleCreated && host.Visible)
			{
				host2 = host;
			}
			else
			{
				host2 = _mainWnd;
			}

			if (host2 != null && host2.IsHandleCreated)
			{
				// BeginInvoke queues the call and returns at once, so the caller does not wait,
				// and any exception surfaces on the UI thread.
				host2.BeginInvoke(method, args);
			}
			else
			{
				method.DynamicInvoke(args);
			}
		}

		public static void OnEventHandler<TEventArgs>(object sender, EventHandler<TEventArgs> handler, TEventArgs e) where TEventArgs : EventArgs
		{
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public static void OnEventHandler(object sender, EventHandler handler, EventArgs e)
		{
			if (handler != null)
			{
				handler(sender, e);
			}
		}
	}
}
