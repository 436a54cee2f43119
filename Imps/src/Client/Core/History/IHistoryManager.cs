using System;

namespace Imps.Client.Core.History
{
    /// <summary>
    /// Keeps the message history of the logged-on user; released when the user leaves.
    /// </summary>
    public interface IHistoryManager : IDisposable
    {
        void SaveMessage(IMessage message);
    }
}
