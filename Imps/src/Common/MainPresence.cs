namespace Imps.Common
{
    /// <summary>
    /// Main presence of a user as the server codes it. Every value from 100 to 999 is online
    /// (MainPresenceHelper); values below 100 are the offline kinds, Unknown marks no value.
    /// </summary>
    public enum MainPresence
    {
        Unknown = -1,
        Offline = 0,
        Invisible = 1,
        OfflineLogin = 2,
        SmsOnline = 3,
        Away = 100,
        OnThePhone = 150,
        BeRightBack = 300,
        Online = 400,
        OutToLunch = 500,
        Busy = 600,
        DoNotDisturb = 800,
        InTheMeeting = 850
    }
}
