namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 记录文件传输的进度 (供续传和界面显示缓存中的文件)。
    /// </summary>
    public interface ITransportManager
    {
        /// <summary>
        /// 记下 TransportingFile.Id 所标识的文件已完成的字节数。
        /// </summary>
        void UpdateCompletedSize(string id, long completedSize);
    }
}
