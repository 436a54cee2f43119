/*
 * Describes an IMPS error with a summary, a description, an optional exception, a numeric type and
 * an optional context; ToString formats it through LogHelper.
 */
using System;
using System.Text ;

namespace Imps.Client.Core
{
    /// <summary>
    /// IMPS核心错误事件数据
    /// </summary>
    public class ImpsErrorEventArgs : EventArgs
    {
        string _desc;
        string _summary;        
        bool _handled;
        Exception _ex;
        int _type;
        object _context;

        int _bizCode;
        int _errorCode;

        /// <summary>
        /// Constructors without an exception default the type to 10, while the overload that takes
        /// an exception but no type uses -1.
        /// </summary>
        public ImpsErrorEventArgs(string summary)
            : this(summary, string.Empty, null, 10) { }
        public ImpsErrorEventArgs(string summary, string desc)
            : this(summary, desc, null, 10) { }
        public ImpsErrorEventArgs(string summary, int type)
            : this(summary, string.Empty, null, type) { }
        public ImpsErrorEventArgs(string summary, string desc, int type)
            : this(summary, desc, null, type) { }
        public ImpsErrorEventArgs(string summary, string desc, Exception ex)
            : this(summary, desc, ex, -1) { }

        public ImpsErrorEventArgs(string summary, string desc, Exception ex, int type,object context)
            : this(summary, desc, ex, type) {
                _context = context;
        }
        /// <summary>
        /// Every public constructor chains to this one, so Handled always starts false.
        /// </summary>
        ImpsErrorEventArgs(string summary, string desc, Exception ex, int type) {
            _summary = summary;
            _desc = desc;
            _ex = ex;
            _type = type;
            _handled = false;
        }
        public int ErrorCode {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        public int BizCode {
            get { return _bizCode; }
            set { _bizCode = value; }
        }
        public bool Handled {
            get { return _handled; }
            set { _handled = value; }
        }
        public int ErrorType {
            get {
                // When both codes are positive, their decimal digits are concatenated: BizCode 12
                // with ErrorCode 404 gives "12404", so the result is 12404. If the joined digits
                // exceed the int range, TryParse fails and 0 is returned. Otherwise the stored
                // type is returned.
                if (BizCode > 0 && ErrorCode > 0) {
                    int et = 0;
                    int.TryParse(string.Format("{0}{1}", BizCode, ErrorCode), out et);
                    return et;
                }
                return _type;
            }
        }
        public bool IsException {
            get {
                return (null != _ex);
            }
        }
        public Exception ErrorException {
            get { return _ex; }
        }
        public string Summary {
            get { return _summary; }
        }
        public string Description {
            get { return _desc; }
        }
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            LogHelper.BuildLogTextForImpsError(sb, this);
            return sb.ToString();
        }
        public object Context{
            get { return _context; }
        }
    }
}
