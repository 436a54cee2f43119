/*
 * Carries the context and outcome callbacks of one asynchronous business operation. The UI context
 * is fixed at construction, and core code sets the business context internally. Core code reports
 * the outcome through FireImpsErrorInUiThread, which logs the error before dispatching it, or
 * through FireSuccessedInUiThread. Both dispatch to the UI thread.
 */
using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// 异步商务操作
    /// </summary>
    public class AsyncBizOperation
    {
        object _contextUi;
        object _contextBiz;
        LightMultiMessageReceiver _lmmr;
        bool? _handled;
        public AsyncBizOperation() { }
        public AsyncBizOperation(object contextForUi) : this() {
            _contextUi = contextForUi;
        }

        public object ContextForUi {
            get { return _contextUi; }
        }
        public object ContextForBiz {
            get { return _contextBiz; }
            internal set { _contextBiz = value; }
        }
        public LightMultiMessageReceiver MultiMessageReceiver {
            get { return _lmmr; }
            set { _lmmr = value; }
        }
        public bool IsImpsErrorHandled {
            // An explicitly assigned value wins. Until one is assigned, the error counts as
            // handled exactly when some handler subscribes to ImpsError.
            get { return _handled ?? (null != ImpsError); }
            set { _handled = value; }
        }
        internal void FireImpsErrorInUiThread(ImpsErrorEventArgs e) {
            LogHelper.LogImpsError(e);
            FuncDispatcher.InvokeEventHandlerInUiThread(
                this, ImpsError, e);
        }
        internal void FireSuccessedInUiThread(EventArgs e) {
            FuncDispatcher.InvokeEventHandlerInUiThread(
                this, Successed, e);
        }

        public event EventHandler<ImpsErrorEventArgs> ImpsError;
        public event EventHandler Successed;
    }
}
