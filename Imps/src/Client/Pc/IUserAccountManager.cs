using System;
using System.Windows.Forms;
using Imps.Client.Core;

namespace Imps.Client.Pc
{
    /// <summary>
    /// The accounts manager of the host: the current user, and logging in and out.
    /// </summary>
    public interface IUserAccountManager
    {
        User CurrentUser { get; }

        void FillUserIdAndPassword(string id, string pass, bool autoLogin);

        void DoLogin();

        bool Login();

        bool LoginOrLogout();

        bool Logout(ref bool cancel);

        void LogoutForcibly();

        void miBySms_Click(object sender, EventArgs e);

        void OnOperationMenuItemsOpening(ToolStripMenuItem operationMenuItem);
    }
}
