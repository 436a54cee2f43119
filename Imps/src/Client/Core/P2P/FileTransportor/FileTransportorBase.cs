using System;
using System.Text;

namespace Imps.Client.Core.P2P.FileTransportor
{
    public static class FileTransportorBase
    {
        /// <summary>
        /// 接收方收完文件后发出的关闭命令 "SHUTDOWN:" 加一个Guid 的字节长度 (45)。
        /// </summary>
        public static readonly int ShutdownCmdLenght = Encoding.UTF8.GetByteCount("SHUTDOWN:" + Guid.Empty);
    }
}
