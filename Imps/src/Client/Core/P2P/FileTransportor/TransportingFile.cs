using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Imps.Client.Core.P2P.ICE;
using Imps.Client.Resource;

namespace Imps.Client.Core.P2P.FileTransportor
{
    /// <summary>
    /// 正在传输的文件: 本地路径、大小、已完成的字节数、前100M的MD5，以及按需打开的文件流。
    /// 发送方以本地文件构造；接收方以对方通告的文件信息构造，路径为空时在默认接收目录下定位
    /// (同名且较短的文件视为上次未完成的下载，从其长度处续传)。
    /// </summary>
    public class TransportingFile : IDisposable
    {
        private const long First100MSize = 100L * 1024 * 1024;

        private readonly string id;
        private readonly string localFilePath;
        private readonly long fileSize;
        private readonly string first100MMd5;
        private readonly bool forUpload;
        private long completedSize;
        private FileStream innerFileStream;

        /// <summary>
        /// 要发送的本地文件
        /// </summary>
        public TransportingFile(string localFilePath)
        {
            FileInfo fi = new FileInfo(localFilePath);
            this.localFilePath = fi.FullName;
            this.fileSize = fi.Length;
            this.first100MMd5 = ComputeFirst100MMd5(this.localFilePath);
            this.forUpload = true;
            this.id = ComputeId(0, first100MMd5, fileSize, this.localFilePath);
        }

        /// <summary>
        /// 要接收的文件
        /// </summary>
        /// <param name="localFilePath">保存路径，为空时在默认接收目录下按文件名定位</param>
        /// <param name="fileSize">文件大小</param>
        /// <param name="fileName">文件名</param>
        /// <param name="completedSize">已接收的字节数</param>
        /// <param name="first100MMd5">对方通告的前100M的MD5</param>
        /// <param name="peer">文件所属的端</param>
        public TransportingFile(string localFilePath, long fileSize, string fileName, long completedSize, string first100MMd5, Peer peer)
        {
            this.fileSize = fileSize;
            this.first100MMd5 = first100MMd5;
            this.completedSize = completedSize;
            if (string.IsNullOrEmpty(localFilePath))
            {
                localFilePath = LocateDownloadFile(fileName, fileSize, out this.completedSize);
            }
            this.localFilePath = localFilePath;
            this.id = ComputeId(peer == null ? 0 : peer.Sid, first100MMd5, fileSize, fileName);
        }

        public string Id
        {
            get { return id; }
        }

        public string LocalFilePath
        {
            get { return localFilePath; }
        }

        public long FileSize
        {
            get { return fileSize; }
        }

        public long CompletedSize
        {
            get { return completedSize; }
            set { completedSize = value; }
        }

        public bool IsCompleted
        {
            get { return completedSize >= fileSize; }
        }

        /// <summary>
        /// 文件前100M (不足100M时为整个文件) 的MD5，32位大写十六进制
        /// </summary>
        public string First100MMd5
        {
            get { return first100MMd5; }
        }

        /// <summary>
        /// 文件流，首次访问时打开: 发送方只读；接收方读写，位置在已完成的字节数处。
        /// </summary>
        public FileStream InnerFileStream
        {
            get
            {
                if (innerFileStream == null)
                {
                    if (forUpload)
                    {
                        innerFileStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    else
                    {
                        string dir = Path.GetDirectoryName(Path.GetFullPath(localFilePath));
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                        innerFileStream = new FileStream(localFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                        innerFileStream.Position = completedSize;
                    }
                }
                return innerFileStream;
            }
        }

        /// <summary>
        /// 在 position 处写入 buffer 的前 count 个字节，已完成的字节数随之变为 position + count。
        /// </summary>
        public void WriteToFile(long position, byte[] buffer, int count)
        {
            if (count <= 0)
                return;
            FileStream fs = InnerFileStream;
            fs.Position = position;
            fs.Write(buffer, 0, count);
            fs.Flush();
            completedSize = position + count;
        }

        public void Close()
        {
            if (innerFileStream != null)
            {
                innerFileStream.Close();
            }
        }

        public void Dispose()
        {
            Close();
        }

        private static string LocateDownloadFile(string fileName, long fileSize, out long completedSize)
        {
            completedSize = 0;
            string dir = GetSaveDirectory();
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            string path = Path.Combine(dir, fileName);
            for (int i = 1; File.Exists(path); i++)
            {
                long length = new FileInfo(path).Length;
                if (length < fileSize)
                {
                    // 上次未完成的下载
                    completedSize = length;
                    break;
                }
                path = Path.Combine(dir, string.Format("{0}({1}){2}", name, i, ext));
            }
            return path;
        }

        private static string GetSaveDirectory()
        {
            User user = P2PManager.Instace.LocalUser;
            try
            {
                if (user != null)
                    return user.Configuration.UserSetting.ConversationSetting.DefaultShareContentSavePath;
            }
            catch (Exception)
            {
            }
            return ImpsPathInfo.DefaultShareContentSavePath;
        }

        private static string ComputeId(long sid, string md5, long size, string name)
        {
            return CryptoHelper.GetMD5(Encoding.UTF8.GetBytes(string.Format("{0}|{1}|{2}|{3}", sid, md5, size, name)));
        }

        private static string ComputeFirst100MMd5(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (MD5 md5 = MD5.Create())
            {
                byte[] buffer = new byte[64 * 1024];
                long remaining = First100MSize;
                int read;
                while (remaining > 0 && (read = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
                {
                    md5.TransformBlock(buffer, 0, read, null, 0);
                    remaining -= read;
                }
                md5.TransformFinalBlock(buffer, 0, 0);
                return CryptoHelper.ToHex(md5.Hash);
            }
        }
    }
}
