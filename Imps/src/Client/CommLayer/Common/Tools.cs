/*
 * Maps each ConnectionState value to a short user-facing status label; any value not listed in the
 * switch falls to the default branch and yields an empty string.
 */
using Imps.Client.Base;

namespace Imps.Client.CommLayer.Common
{
    static class Tools
    {
        public static string GetConnectionStateString(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Initialized:
                    return "未建立连接";
                case ConnectionState.Connecting:
                    return "正在连接...";
                case ConnectionState.Disconnecting:
                    return "正在断开...";
                case ConnectionState.Disconnected:
                    return "已断开";
                case ConnectionState.Connected:
                    return "已连接";
                default:
                    return "";
            }
        }
    }
}
