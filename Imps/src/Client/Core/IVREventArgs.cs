using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// The status of one voice participant changed.
    /// </summary>
    public class IVREventArgs : EventArgs
    {
        private IVR _ivr;

        public IVREventArgs(IVR ivr)
        {
            _ivr = ivr;
        }

        public IVR IVR
        {
            get { return _ivr; }
        }
    }
}
