namespace Imps.Client.CommLayer.NetworkDetect
{
    using System;

    /// <summary>
    /// 网络检测动作
    /// </summary>
    public class DetectAction : IDisposable
    {
        /// <summary>
        /// 检测数据
        /// </summary>
        private DetectData _detectData = new DetectData();
        /// <summary>
        /// 检测是否可以继续
        /// </summary>
        private bool _canResume;
        /// <summary>
        /// 下一个检测阶段
        /// </summary>
        private NetworkDetectStage _nextStage;
        /// <summary>
        /// 描述
        /// </summary>
        private string _description = string.Empty;

        /// <summary>
        /// 构造
        /// </summary>
        public DetectAction()
        {
            //do nothing
        }

        /// <summary>
        /// 检测数据
        /// </summary>
        public DetectData DetectData
        {
            get { return _detectData; }
            set { _detectData = value; }
        }

        /// <summary>
        /// 当前检测阶段
        /// </summary>
        public virtual NetworkDetectStage CurrentStage
        {
            // The base class reports the adapter stage; each subclass overrides this with its own
            // stage.
            get { return NetworkDetectStage.NetworkAdapter; }
        }

        /// <summary>
        /// 如果没有通过，是否可以继续
        /// </summary>
        public bool CanResume
        {
            get { return _canResume; }
            protected set { _canResume = value; }
        }

        /// <summary>
        /// 下一个检测阶段
        /// </summary>
        public NetworkDetectStage NextStage
        {
            get { return _nextStage; }
            protected set { _nextStage = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _description; }
            protected set { _description = value; }
        }

        #region 事件
        /// <summary>
        /// 开始检测的
        /// </summary>
        public virtual void BeginDetectAction()
        { 
            //do nothing
        }

        /// <summary>
        /// 取消检测动作
        /// </summary>
        public virtual void CancelDetectAction()
        {
            //do nothing
        }

        /// <summary>
        /// 检测完成
        /// </summary>
        public event EventHandler<DetectEventArgs> OnDetectFinished;

        /// <summary>
        /// 触发检测完成事件
        /// </summary>
        protected void FireDetecFinsihedEvent(object sender, DetectEventArgs e)
        {
            // Copying the delegate avoids a race with a handler being removed between the null
            // check and the call.
            EventHandler<DetectEventArgs> handler = OnDetectFinished;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion

        #region IDispose Members
        /// <summary>
        /// 析构
        /// </summary>
        public virtual void Dispose()
        {
            //do nothing
        }
        #endregion
    }
}
