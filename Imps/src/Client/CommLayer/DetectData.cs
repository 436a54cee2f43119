namespace Imps.Client.CommLayer
{
    using System.Collections.Generic;
    using Imps.Client.Core;

    /// <summary>
    /// 检测数据
    /// </summary>
    public class DetectData
    {
        /// <summary>
        /// 服务器dns记录
        /// </summary>
        private List<string> _ServerDnsName = new List<string>();

        /// <summary>
        /// 服务器
        /// </summary>
        private Dictionary<string, int> _Servers = new Dictionary<string, int>();

        /// <summary>
        /// Taken from the shared NetworkSetting instance when the object is built.
        /// </summary>
        private NetworkSetting _networkSetting = NetworkSetting.Instance;

        /// <summary>
        /// 构造
        /// </summary>
        public DetectData() { }

        /// <summary>
        /// 服务器dns记录
        /// </summary>
        public List<string> ServerDnsName
        {
            get { return _ServerDnsName; }
        }

        /// <summary>
        /// 服务器
        /// </summary>
        public Dictionary<string, int> Servers
        {
            get { return _Servers; }
        }

        /// <summary>
        /// appconfig实例 
        /// </summary>
       public NetworkSetting NetworkSetting
       {
           get { return _networkSetting; }
       }
    }
}
