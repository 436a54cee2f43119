/*
 * Reads conversation limits and emotion-picture service addresses from the shared SystemSetting.
 * When a key is absent it falls back to built-in defaults: 32 participants, 400 and 2000 for the
 * two message lengths, 51200 for picture size, "200*200" for the picture rectangle, and empty
 * strings for the three URLs.
 */
using System.Drawing;

namespace Imps.Client.Core
{
    public class SysConversationSetting
    {
        private SystemSetting _systemSetting;

        internal SysConversationSetting(SystemSetting systemSetting)
        {
            this._systemSetting = systemSetting;
        }

        public int MaxParticipations
        {
            get { return this._systemSetting.GetPropertyValue<int>("MaxParticipations", 32); }
        }

        public int MaxLengthOneMessage
        {
            get { return this._systemSetting.GetPropertyValue<int>("MaxLengthOneMessage", 400); }
        }

        public int MaxLengthOneMessageWithHtmlTag
        {
            get { return this._systemSetting.GetPropertyValue<int>("MaxLengthOneMessageWithHtmlTag", 2000); }
        }

        public Font HistoryFont
        {
            // Creates a new Font on every read, and Font is IDisposable, so each caller owns the
            // instance it gets.
            get { return new Font("Arial", 11, FontStyle.Regular); }
        }

        public int MaxEmotionPicSize
        {
            get { return this._systemSetting.GetPropertyValue<int>("max-emotion-pic-size", 51200); }
        }

        /// <summary>
        /// Returned as the raw text, for example "200*200", not parsed into numbers.
        /// </summary>
        public string MaxEmotionPicRect
        {
            get { return this._systemSetting.GetPropertyValue<string>("max-emotion-pic-rect", "200*200"); }
        }

        public string UriCheckEmotion
        {
            get { return this._systemSetting.GetPropertyValue<string>("check-emotion-pic-url", string.Empty); }
        }
        public string UriSetEmotion
        {
            get { return this._systemSetting.GetPropertyValue<string>("set-emotion-pic-url", string.Empty); }
        }
        public string UriGetEmotion
        {
            get { return this._systemSetting.GetPropertyValue<string>("get-emotion-pic-url", string.Empty); }
        }

    }
}
