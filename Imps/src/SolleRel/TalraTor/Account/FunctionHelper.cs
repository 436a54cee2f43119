using Imps.Client.Core;

namespace SolleRel.TalraTor.Account
{
    /// <summary>
    /// Process-wide access to the user of the accounts manager built last.
    /// </summary>
    public static class FunctionHelper
    {
        private static User _currentUser;

        public static User CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }
    }
}
