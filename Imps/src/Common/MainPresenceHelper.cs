/*
 * Classifies presence values and turns them into Chinese status labels, with a variant for contact
 * lists that leaves the ordinary online states blank.
 */
namespace Imps.Common
{
    public class MainPresenceHelper
    {
        #region method

        /// <summary>
        /// Tests the underlying integer against an inclusive range. Any value from 100 to 999
        /// counts as online, so the result depends only on the number, not on which name it
        /// carries.
        /// </summary>
        static public bool IsOnline(MainPresence mainPresence)
        {
            int v = (int) mainPresence;
            return (v >= 100 && v <= 999);
        }

        static public bool IsSmsOnline(MainPresence mainPresence)
        {
            return mainPresence == MainPresence.SmsOnline;
        }

        static public bool IsOffline(MainPresence mainPresence)
        {
            return mainPresence == MainPresence.Offline;
        }

        /// <summary>
        /// Named values map directly, e.g. Busy gives 忙碌 (busy). A value with no case of its own
        /// gets 在线 (online) when its number is in IsOnline's range. Otherwise it gets an empty
        /// string, because SmsOnline and Offline already have their own cases.
        /// </summary>
        static public string MainPresence2Str(MainPresence mainPresence)
        {
            switch (mainPresence)
            {
                case MainPresence.Unknown:
                    return string.Empty;

                case MainPresence.Offline:
                    return "离线";

                case MainPresence.SmsOnline:
                    return "短信在线";

                case MainPresence.Online:
                    return "在线";

                case MainPresence.Busy:
                    return "忙碌";

                case MainPresence.DoNotDisturb:
                    return "免打扰";

                case MainPresence.BeRightBack:
                    return "马上回来";

                case MainPresence.Away:
                    return "离开";

                case MainPresence.InTheMeeting:
                    return "会议中";

                case MainPresence.OnThePhone:
                    return "接听电话";

                case MainPresence.OutToLunch:
                    return "外出用餐";

                case MainPresence.Invisible:
                    return "隐身";

                case MainPresence.OfflineLogin:
                    return "脱机";

                default:
                    if (IsOnline(mainPresence))
                    {
                        return "在线";
                    }
                    else if (IsSmsOnline(mainPresence))
                    {
                        return "短信在线";
                    }
                    else if (IsOffline(mainPresence))
                    {
                        return "离线";
                    }
                    else
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// Online and SmsOnline give an empty string. Every other value gets MainPresence2Str's
        /// label; Away gives 离开 (away), and an unnamed value in the online range still shows 在线.
        /// </summary>
        static public string MainPresence2DisplayStrInContactList(MainPresence mainPresence)
        {
            if (mainPresence == MainPresence.Online || MainPresenceHelper.IsSmsOnline(mainPresence))
            {
                return string.Empty;
            }
            return MainPresence2Str(mainPresence);
        }

        #endregion
    }
}
