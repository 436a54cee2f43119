/*
 * Decides whether a message in a dialog starts a new display line or continues the previous one.
 * Consecutive messages from the same sender that arrive within the configured NewLineInterval
 * seconds are grouped. SetNextNewLine forces the next message onto a new line.
 */
namespace Imps.Client.Core
{
    using System;
    using Resource;

    public class MessageManager
    {
        private Dialog _dialog = null;
        private string _lastUri = null;
        private DateTime _lastTime = DateTime.Now;
        private bool _nextNewLine = true;

		public MessageManager(Dialog dialog)
		{
            _dialog = dialog;
		}

        /// <summary>
        /// Every call stores the message's sender and time as the new reference, even when the
        /// message is grouped. With a 60-second interval, messages from one URI at 0, 50 and 100
        /// seconds are therefore all grouped. Any exception, such as missing configuration, returns
        /// false.
        /// </summary>
        public bool IsMessageNewLine(Message msg)
        {
            lock (this)
            {
                try
                {
                    bool isNewLine = true;
                    if (_nextNewLine)
                    {
                        isNewLine = true;
                        _nextNewLine = false;
                    }
                    else
                    {
                        if (msg.FromUri == _lastUri && msg.Time.Subtract(_lastTime).TotalSeconds < _dialog.Owner.Configuration.UserSetting.ConversationSetting.NewLineInterval)
                        {
                            isNewLine = false;
                        }
                    }
                    _lastUri = msg.FromUri;
                    _lastTime = msg.Time;
                    return isNewLine;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        public void SetNextNewLine()
        {
        	_nextNewLine = true;
        }
    }
}
