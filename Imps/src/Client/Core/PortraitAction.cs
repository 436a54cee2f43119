/*
 * Starts downloading portraits during login without ever blocking or failing the login. The cache
 * check always reports a hit. Execute starts the user's PortraitDownloader and returns true even
 * when starting throws, which is only reported. Clear stops the downloader.
 */
using System;
using Imps.Client.Base;
using Imps.Client.Core;
using Imps.Client.Core.Login;
using Imps.Utils;

namespace Imps.Client.Core
{
    public sealed class PortraitAction : LoginAction
    {
        /// <summary>
        /// 错误提示消息
        /// </summary>
        private const string errorMessage = "下载头像过程中出现错误";

        /// <summary>
        /// 下载头像的Action
        /// </summary>
        /// <param name="user"></param>
        public PortraitAction(User user, ILoginListner listner)
            :base(user, listner)
        {
        }

        /// <summary>
        /// 登录的阶段
        /// </summary>
        public override LoginStage LoginStage
        {
            get
            {
                return LoginStage.DownloadPortrait;
            }
        }

        /// <summary>
        /// 本地缓存检查
        /// </summary>
        public override bool LocalCacheHit
        {
            get
            {
                // Always a hit, whatever is stored locally.
                return true;
            }
        }

        /// <summary>
        /// 执行登录操作
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            try
            {
                NotifyMessage("开始下载头像");
                // BeginDownload is only started here, and Execute does not wait for the download
                // to finish.
                this.User.PortraitDownloader.BeginDownload();
            }
            catch (Exception ex)
            {
                NotifyException(errorMessage, ex);
            }
            // true is returned even when starting the download failed.
            return true;
        }

        /// <summary>
        /// 取消操作
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// 对象销毁
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// 清除辅助变量
        /// </summary>
        public override void Clear()
        {
            // Clearing this stage stops any download in progress.
            this.User.PortraitDownloader.StopDownload();
        }
    }
}
