using System;
using System.Windows.Forms;

namespace Imps.Client.Pc
{
    /// <summary>
    /// The host window of the client, as the helpers of the client see it.
    /// </summary>
    public interface IFrameworkWindow
    {
        /// <summary>
        /// The main window, or null when the host shows none.
        /// </summary>
        [Obsolete("Owner of message boxes only; may be null.")]
        Form MainWindow { get; }

        /// <summary>
        /// Where errors, warnings and questions are shown.
        /// </summary>
        IUnifiedMessageBox UnifiedMessageBox { get; }
    }
}
