using System;
using Imps.Client.Core.P2P.FileTransportor;

namespace Imps.Client.Core
{
    /// <summary>
    /// Records the progress of file transfers of the logged-on user in the user's store
    /// (DbHelper).
    /// </summary>
    public class DbTransportManger : ITransportManager
    {
        private DbTransportManger()
        {
        }

        public static ITransportManager GetInstance(User owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            return new DbTransportManger();
        }

        public void UpdateCompletedSize(string id, long completedSize)
        {
            DbHelper.Instance.SetCompletedSize(id, completedSize);
        }
    }
}
