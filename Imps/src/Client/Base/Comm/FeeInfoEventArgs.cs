/*
 * Carries the result of a fee-related HTTP request: the shared HTTP outcome fields from the base
 * class, plus two text values and a version number. Both strings start empty rather than null, and
 * Version starts at zero.
 */
using System;
using Imps.Client.Resource;
using Imps.Common;
using Imps.Utils;
using Imps.Client.Utils;

namespace Imps.Client.Base.Comm{
    /// <summary>
    /// 资费相关http协议回应结果
    /// </summary>
    public class FeeInfoEventArgs : HttpAppEventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FeeInfoEventArgs() : base(){
            _text = string.Empty;
            _secondtext = string.Empty;
        }

        private string _text;
        /// <summary>
        /// info
        /// </summary>
        public string Text {
            get { return _text; }
            set { _text = value; }
        }

        private string _secondtext;
        public string Secondtext {
            get { return _secondtext; }
            set { _secondtext = value; }
        }

        private int _version;
        public int Version {
            get { return _version; }
            set { _version = value; }
        }
    }
}
