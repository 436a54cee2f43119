/*
 * Shows errors to the user through the framework window's unified message box. The handler
 * wrappers run a delegate and split failures: an ApplicationException shows only its Message as an
 * error, and any other exception goes to ShowException. The ImpsErrorEventArgs helpers log the
 * summary, description and exception, choose a visible owner form, show one dialog and mark the
 * event Handled, so repeated calls for the same event do nothing.
 */
using System;
using Imps.Client.Core;
using System.Windows.Forms;

namespace Imps.Client.Pc
{
    public static class UiErrorHelper
    {
        public static void HandEventSafely<TEventArgs>(
            IFrameworkWindow frameworkWnd, EventHandler<TEventArgs> handler, object sender, TEventArgs e)
            where TEventArgs : EventArgs
        {
            try
            {
                // Only exceptions thrown synchronously by the handler are caught; if showing the
                // message box throws, that exception escapes to the caller.
                handler(sender, e);
            }
            catch (ApplicationException appEx)
            {
                frameworkWnd.UnifiedMessageBox.ShowError(appEx.Message);
            }
            catch (Exception ex)
            {
                frameworkWnd.UnifiedMessageBox.ShowException(ex);
            }
        }

        public static void HandEventSafely(IFrameworkWindow frameworkWnd, SimpleEventHandler handler)
        {
            try
            {
                handler();
            }
            catch (ApplicationException appEx)
            {
                frameworkWnd.UnifiedMessageBox.ShowError(appEx.Message);
            }
            catch (Exception ex)
            {
                frameworkWnd.UnifiedMessageBox.ShowException(ex);
            }
        }

        /// <summary>
        /// Same ApplicationException split as the wrappers, for an exception that was already
        /// caught elsewhere.
        /// </summary>
        public static void HandExceptionSafely(IFrameworkWindow frameworkWnd, Exception ex)
        {
            if (ex is ApplicationException)
            {
                frameworkWnd.UnifiedMessageBox.ShowError(ex.Message);
            }
            else
            {
                frameworkWnd.UnifiedMessageBox.ShowException(ex);
            }
        }

        public static void ShowImpsError(IFrameworkWindow framework, Form owner, ImpsErrorEventArgs e)
        {
            try
            {
                if (e.Handled) return;
                string desc = e.Description ?? string.Empty;
                string log = desc;
                if (e.ErrorException != null) log += "\r\n" + e.ErrorException.ToString();
                Imps.Client.Utils.ClientLogger.WriteGeneral(e.Summary, log);

                // Falls back to framework.MainWindow when owner is null, has no handle yet or is
                // hidden; warning 618 is the obsolete-member warning, silenced for this one read.
                if (owner == null || !owner.IsHandleCreated || !owner.Visible)
                {
#pragma warning disable 618
                    owner = framework.MainWindow;
#pragma warning restore 618
                }

                framework.UnifiedMessageBox.ShowWarning(owner, e.Summary, desc);

                e.Handled = true;
            }
            catch (Exception appEx)
            {
                Imps.Client.Utils.ClientLogger.WriteException(appEx);
            }
        }


        public static DialogResult ShowImpsAlert(IFrameworkWindow framework, Form owner, 
            ImpsErrorEventArgs e, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Cancel is returned when the event was already handled or any step fails.
            DialogResult result = DialogResult.Cancel;
            try
            {
                if (e.Handled) return result;
                string desc = e.Description ?? string.Empty;
                string log = desc;
                if (e.ErrorException != null) log += "\r\n" + e.ErrorException.ToString();
                Imps.Client.Utils.ClientLogger.WriteGeneral(e.Summary, log);
                if (owner == null || !owner.IsHandleCreated || !owner.Visible)
                {
#pragma warning disable 618
                    owner = framework.MainWindow;
#pragma warning restore 618
                }
                result = framework.UnifiedMessageBox.Show(owner, e.Summary, "", buttons, icon);
                e.Handled = true;
            }
            catch (Exception appEx)
            {
                Imps.Client.Utils.ClientLogger.WriteException(appEx);
            }
            return result;
        }
    }
}
