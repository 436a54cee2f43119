/*
 * Maps a PhoneStatus to its Chinese label: 开机 (on), 关机 (off), 通话中 (on a call) or 会议中 (in a
 * meeting), and an empty string for Unknown or any unlisted value.
 */
namespace Imps.Common
{
    public class PhoneStatusHelper
    {
        static public string PhoneStatus2Str(PhoneStatus phoneStatus)
        {
            switch (phoneStatus)
            {
                case PhoneStatus.Unknown:
                    return string.Empty;

                case PhoneStatus.On:
                    return "开机";

                case PhoneStatus.Off:
                    return "关机";

                case PhoneStatus.OnThePhone:
                    return "通话中";

                case PhoneStatus.OnTheMetting:
                    return "会议中";

                default:
                    return string.Empty;
            }
        }
    }
}
