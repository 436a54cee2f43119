/*
 * SMS status values: offline is 0, the default, and online is 1.
 */
namespace Imps.Client.Core
{
    public enum ServerSmsStatusValue
    {
        SMS_Offline = 0,
        SMS_Online = 1,
    }
}
