namespace Imps.Client.CommLayer.NetworkDetect
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 检测事件参数
    /// </summary>
    public class DetectEventArgs : EventArgs
    {
        private bool _passed;
        private List<DetectResult> _details;

        /// <summary>
        /// 构造
        /// </summary>
        public DetectEventArgs()
            : this(false)
        {
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="passed"></param>
        public DetectEventArgs(bool passed)
            : this(passed, new List<DetectResult>())
        {
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="passed"></param>
        /// <param name="details"></param>
        public DetectEventArgs(bool passed, List<DetectResult> details)
        {
            _passed = passed;
            // The list is stored as given; a null list stays null.
            _details = details;
        }

        /// <summary>
        /// 是否通过
        /// </summary>
        public bool Passed
        {
            get { return _passed; }
        }

        /// <summary>
        /// 详细的检测结果
        /// </summary>
        public List<DetectResult> Details
        {
            get { return _details; }
            set { _details = value; }
        }
    }
}
