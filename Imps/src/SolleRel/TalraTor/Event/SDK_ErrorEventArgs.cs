/*
 * Carries an ErrorType and an Exception for error reports raised by TalraTor. The string
 * constructor wraps its text in a new Exception, so Message holds an Exception in both cases and
 * the text is read through Message.Message.
 */
using System;

namespace SolleRel.TalraTor.Event
{
    /// <summary>
    /// TalraTor中错误反馈的机制
    /// 方便高层Bss快速定位Sdk中的bug
    /// </summary>
    public class SDK_ErrorEventArgs:System.EventArgs
    {
        #region 变量

        private Event.ErrorType et;
        private Exception message;

        #endregion

        #region 属性

        public Event.ErrorType ErrorType
        {
            get { return et; }
        }

        public Exception Message
        {
            get { return message; }
        }
        #endregion

        #region 初始化

        public SDK_ErrorEventArgs(Event.ErrorType et, Exception Message)
        {
            this.et = et;
            this.message = Message;
        }

        public SDK_ErrorEventArgs(Event.ErrorType et, string Message)
        {
            this.et = et;
            this.message = new Exception(Message);
        }

        #endregion

    }
}
