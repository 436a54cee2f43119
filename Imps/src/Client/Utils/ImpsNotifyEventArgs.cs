using System;

namespace Imps.Client.Utils
{
    /// <summary>
    /// A notice for the user: a text and an optional title (null when the notice has none).
    /// </summary>
    public class ImpsNotifyEventArgs : EventArgs
    {
        private string _title;
        private string _text;

        public ImpsNotifyEventArgs(string text)
            : this(null, text)
        {
        }

        public ImpsNotifyEventArgs(string title, string text)
        {
            _title = title;
            _text = text;
        }

        public string Title
        {
            get { return _title; }
        }

        public string Text
        {
            get { return _text; }
        }
    }
}
