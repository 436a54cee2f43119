using System;
using System.Collections.Generic;

namespace Imps.Client.Core
{
    /// <summary>
    /// The store of the logged-on user that the history and transport managers write to. It is
    /// opened for one user id when the user logs on and closed when the user leaves; this client
    /// keeps it in memory only.
    /// </summary>
    public sealed class DbHelper : IDisposable
    {
        private static readonly DbHelper _instance = new DbHelper();

        private readonly object _syncRoot = new object();
        private string _userId;
        private List<IMessage> _messages;
        private Dictionary<string, long> _completedSizes;

        private DbHelper()
        {
        }

        public static DbHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Opens the store of the user. Opening it again for the same user keeps what it holds.
        /// </summary>
        public void InitializeDatabase(string userId)
        {
            lock (_syncRoot)
            {
                if (_messages != null && _userId == userId)
                    return;
                _userId = userId;
                _messages = new List<IMessage>();
                _completedSizes = new Dictionary<string, long>();
            }
        }

        /// <summary>
        /// Closes the store; writes after this are dropped until it is opened again.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                _userId = null;
                _messages = null;
                _completedSizes = null;
            }
        }

        internal void AddMessage(IMessage message)
        {
            lock (_syncRoot)
            {
                if (_messages != null)
                    _messages.Add(message);
            }
        }

        internal void SetCompletedSize(string id, long completedSize)
        {
            lock (_syncRoot)
            {
                if (_completedSizes != null)
                    _completedSizes[id] = completedSize;
            }
        }
    }
}
