using System;
using System.Windows.Forms;
using System.IO;
using Imps.Utils;
namespace Imps.Client.Resource
{
    public class ImpsPathInfo
    {
       /// <summary>
       /// 全局路径　－－《应用程序全局数据路径 C:\Documents and Settings\guest\Application Data*%
       /// </summary>
        public static string ApplicationDataDir
        {
            get
            {
                // Per-user roaming application data folder joined with the short English product
                // name.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDictionary.ShortEnglishName);
            }
        }

        /// <summary>
        /// Cookies路径 (C:\Documents and Settings\guest\Cookies)
        /// </summary>
        public static string CookiesDir
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Cookies); }
        }

        /// <summary>
        /// Fetion默认文件图存储路径
        /// </summary>
        public static string DefaultShareContentSavePath
        {
            get
            {
                // The user's Documents folder joined with the configured folder name for saved
                // shared content.
                return Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), AppDictionary.ShareContentFolderName);
            }
        }

        /// <summary>
        /// 程序安装的目录 如:C:\Program Files\Feixin\
        /// </summary>
        public static string StartupPath
        {
            get
            {
                return FilePathHelper.AppBaseDir;
            }
        }

        /// <summary>
        /// Explorer缓存路径(C:\Documents and Settings\guest\Local Settings\Temporary Internet Files)
        /// </summary>
        public static string InternetCacheDir
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.InternetCache); }
        }

        /// <summary>
        /// 开机启动路径(C:\Documents and Settings\guest\「开始」菜单\程序\启动)
        /// </summary>
        public static string StartupDir
        {
            // The current user's Start menu Startup folder; shortcuts placed here run at logon.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Startup); }
        }
    }
}
