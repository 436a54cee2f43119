/*
 * Sets out what a connection manager offers: SIP connections and HttpWebRequests built for the
 * current connection mode, a web proxy, a Reset, and a connection test. IConnectionConfigation
 * carries the direct, HTTP-proxy and SOCKS-proxy settings that TestConnection checks for a chosen
 * ConnectionType. The test reports each step through TestConnectionCallBack as a
 * TestConnectionStatus plus a text description. Mode changes are announced through the
 * ConnectionModeChanged event with a HttpConnectionModeChangedDelegate.
 */
using System;
using System.Net;
using Imps.Client.Base.Comm;
using Imps.Client.CommLayer;
using Imps.Client.CommLayer.SocksSipConnection;
using Imps.Client.Core;
using Imps.Common;

namespace Imps.Client.Base
{
    public interface IConnectionManager
    {
        event HttpConnectionModeChangedDelegate ConnectionModeChanged;

        void Reset();

        // 系统和用户加载完毕后才能执行
        ISipConnection CreateSipConnection(object context);

        HttpWebRequest CreateHttpWebRequest(string url, object context, bool doPost, bool withCookie);

        IWebProxy WebProxy { get; }

        // 1. 根据当前的连接模式创建HttpWebRequest
        // 2. 供测试连接页面使用的专用接口
        // 矫正连接层级: 对于SocksProxy, 检测成功后, 保持管报器不变 
        //              对于HttpProxy, 先"使用HttpProxy-明文", 失败则"使用HttpProxy-密文"
        //              对于这种模式需要考虑反复修改系统配置的问题
        //                  采用内存代理, 先运行http的检查
        //                  借用导航服务检查
        void TestConnection(TestConnectionCallBack callBack, IConnectionConfigation configation, ConnectionType connectionType);
    }

    /// <summary>
    /// Nothing in this interface keeps UseDirect, UseHttpProxy, UseIeProxy and UseSocksProxy
    /// mutually exclusive, so more than one can be true at once.
    /// </summary>
    public interface IConnectionConfigation
    {
        string HttpProxyUserName { get; }
        string HttpProxyPassword { get; }
        string HttpProxyHost { get; }
        int HttpProxyPort { get; }
        bool UseHttpProxy { get; }
        bool UseIeProxy { get; }

        //SOCKS代理
        string SocksProxyHost { get; }
        int SocksProxyPort { get; }
        string SocksProxyUserName { get; }
        string SocksProxyPassword { get; }
        bool UseSocksProxy { get; }

        bool UseDirect { get; }
    }

    /// <summary>
    /// Its implicit values 0, 1 and 2 equal HttpConnectionMode's Director, UseSocksProxy and
    /// UseHttpProxy, so a cast between the two enums keeps its meaning for these three. Disable (3)
    /// has no counterpart here.
    /// </summary>
    public enum ConnectionType
    {
        Direct,
        SocksProxy,
        HttpProxy,
    }

    public enum TestConnectionStatus
    {
        Info,
        Successed,
        Failed,
    }

    public enum HttpConnectionMode
    {
        Director = 0, // 直接建链
        UseSocksProxy = 1, // 使用SocksProxy连接
        UseHttpProxy = 2, // 使用HttpProxy连接
        Disable = 3 // 是否允许应用程序切换连接层级
    }

    public delegate void HttpConnectionModeChangedDelegate(object sender, HttpConnectionModeChangedEventArgs e);

    public delegate void TestConnectionCallBack(TestConnectionStatus status, String desc);
}
