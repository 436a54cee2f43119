using System;
using Imps.Client.Core.History;

namespace Imps.Client.Core
{
    /// <summary>
    /// Saves the messages of the logged-on user into the user's store (DbHelper).
    /// </summary>
    public class DbHistoryManager : IHistoryManager
    {
        private bool _disposed;

        public DbHistoryManager(User owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
        }

        public void SaveMessage(IMessage message)
        {
            if (_disposed || message == null)
                return;
            DbHelper.Instance.AddMessage(message);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
