/*
 * Adds one IsValid flag to HttpAppEventArgs; it reads false until a caller sets it.
 */
using Imps.Client.Base.Comm;

namespace Imps.Client.Core
{
    public class SysCfgEventArgs : HttpAppEventArgs
    {
        private bool _IsValid;

        public SysCfgEventArgs()
        {

        }

        public bool IsValid
        {
            set { _IsValid = value; }
            get { return _IsValid; }
        }
    }
}
