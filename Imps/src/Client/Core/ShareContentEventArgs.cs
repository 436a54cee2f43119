using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A shared content was added to or removed from a dialog.
    /// </summary>
    public class ShareContentEventArgs : EventArgs
    {
        private ShareContent _shareContent;

        public ShareContentEventArgs(ShareContent shareContent)
        {
            _shareContent = shareContent;
        }

        public ShareContent ShareContent
        {
            get { return _shareContent; }
        }
    }
}
