/*
 * Carries the outcome of a user registration to event handlers as four settable values: an error
 * code, an id, explanatory text and a URI.
 */
namespace Imps.Client.Core
{
    using System;


    /// <summary>
    /// 用户注册后的结果
    /// </summary>
    public class RegisterResultEventArgs : EventArgs
    {
        /// <summary>
        /// Fields start at 0 or null and are set only through the public setters, so handlers see
        /// whatever the code raising the event assigned.
        /// </summary>
        private short _errCode;
        private long _sid;
        private string _explain;
        private string _uri;
        /// <summary>
        /// 错误码
        /// </summary>
        public short ErrorCode
        {
            get { return _errCode; }
            set { _errCode = value; }
        }

        /// <summary>
        /// 注册的ID
        /// </summary>
        public long Sid
        {
            get { return _sid; }
            set { _sid = value; }
        }

        /// <summary>
        /// 说明文字
        /// </summary>
        public string Explain
        {
            get { return _explain; }
            set { _explain = value; }
        }

        /// <summary>
        /// 用户UIR
        /// </summary>
        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }
    }
}
