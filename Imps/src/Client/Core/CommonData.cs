/*
 * Configuration-file categories, account-remember bit values, and a bool check delegate that takes
 * no arguments.
 */
using System;

namespace Imps.Client.Core
{
    // 配置文件类型 
    public enum ConfigCategory
    {
        System = 1,                 // 系统配置
        User = 5,                    // 用户配置，Default.xcfg
        LocalFixed = 10,             // 本机基地版配置，Default.xcfg
        LocalWindowsAccount = 15,    // Windows系统账户相关的配置信息 ,WindowsUserConfig.xml
        LocalUser = 20               // 飞信客户端账户相关的配置信息 Params.xml
    }

    /// <summary>
    /// The values are powers of two, so they combine with |; for example, UserID | Password is
    /// 0x03.
    /// </summary>
    public enum AccountRememberFlags
    {
        None = 0x00,
        UserID = 0x01,
        Password = 0x02,
        LoginPresence = 0x04,
    };

    public delegate Boolean CheckDelegate();
}
