/*
 * Brackets a batch of changes: constructing it calls SuspendUpdate on the host and Dispose calls
 * ResumeUpdate, so it fits a using block.
 */
using System;

namespace Imps.Client
{
    public struct Suspender : IDisposable
    {
        private ISuspendable _host;

        public Suspender(ISuspendable host)
        {
            if (null == host)
            {
                throw new ArgumentNullException("host");
            }
            _host = host;

            //开启挂起，以便调用方优化调用方式
            _host.SuspendUpdate();
        }

        public void Dispose()
        {
            //恢复挂起
            _host.ResumeUpdate();
        }

    }
}
