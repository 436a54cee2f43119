using System;
using System.Xml;

namespace Imps.Client.Core {
    /// <summary>
    /// 表示回铃音为我的联络人的状态
    /// </summary>
    public class CrbtToMePresence {
        private DateTime _updateTime;
        
        /// <summary>
        /// 状态更新时间
        /// </summary>
        public DateTime UpdateTime {
            get { return _updateTime; }
            set { _updateTime = value; }
        }

        /// <summary>
        /// Loads the XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        public virtual void LoadXmlNode(XmlNode node)
        { }
    }
}
