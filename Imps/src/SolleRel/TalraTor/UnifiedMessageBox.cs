using System;
using System.Windows.Forms;
using Imps.Client.Pc;
using SolleRel.TalraTor.Event;

namespace SolleRel.TalraTor
{
    /// <summary>
    /// The SDK has no window, so nothing is shown: what the client asks to show reaches the host
    /// the way the SDK reports everything else, through TalraTor.SDK_Error.
    /// </summary>
    public class UnifiedMessageBox : IUnifiedMessageBox
    {
        private TalraTor _frameworkWnd;

        public UnifiedMessageBox(TalraTor framework)
        {
            _frameworkWnd = framework;
        }

        /// <summary>
        /// Reported like a warning. Nobody can answer, so no button counts as pressed.
        /// </summary>
        public DialogResult Show(IWin32Window owner, string summary, string description, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            ShowWarning(owner, summary, description);
            return DialogResult.None;
        }

        public void ShowError(string text)
        {
            _frameworkWnd.doSDK_Error(this, ErrorType.General, text);
        }

        public void ShowException(Exception ex)
        {
            _frameworkWnd.doSDK_Error(this, ErrorType.General, ex);
        }

        /// <summary>
        /// The summary, and the description on a line of its own when there is one.
        /// </summary>
        public void ShowWarning(IWin32Window owner, string summary, string description)
        {
            string text = summary ?? string.Empty;
            if (!string.IsNullOrEmpty(description))
            {
                text += "\r\n" + description;
            }
            _frameworkWnd.doSDK_Error(this, ErrorType.General, text);
        }
    }
}
