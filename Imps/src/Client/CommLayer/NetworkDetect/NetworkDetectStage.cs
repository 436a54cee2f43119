/*
 * Network diagnosis enums: a verdict for each check, and the stages numbered upward to Finished
 * (99) so they compare in sequence.
 */
using System.Net;
using Imps.Client.Core;

namespace Imps.Client.CommLayer.NetworkDetect
{
    // 网络故障诊断状态
    public enum DetectStatus
    {
        Passed,
        Failed,
        Suspect
    }

    // 网络故障诊断阶段
    public enum NetworkDetectStage
    {
        NetworkAdapter = 0, // 网络适配器
        IPEndPoint = 1, // IP地址
        GateWay = 5,
        IeOffline = 10, // Ie工作脱机模式
        HostFile = 15, // Hosts文件被修改
        DNS = 20, // DNS
        Proxy = 25, // 代理服务器
        KeyPort = 30, // 关键端口
        Finished = 99,
    }
}
