using System;
using System.Windows.Forms;

namespace Imps.Client.Pc
{
    /// <summary>
    /// Shows errors, warnings and questions for the host.
    /// </summary>
    public interface IUnifiedMessageBox
    {
        DialogResult Show(IWin32Window owner, string summary, string description, MessageBoxButtons buttons, MessageBoxIcon icon);

        void ShowError(string text);

        void ShowException(Exception ex);

        void ShowWarning(IWin32Window owner, string summary, string description);
    }
}
