/*
 * Loads six presence and tray icons once from embedded resources and exposes them through static
 * read-only properties. A static field initializer creates the only instance, whose constructor
 * calls Init to fill the static fields before any property reads them.
 */
using System.Drawing;

namespace Imps.Client.Resource
{
    public class ImpsTrayIcons
    {
        /// <summary>
        /// Because the icon fields below have no initializers of their own, the values Init assigns
        /// are not reset afterward.
        /// </summary>
        private static ImpsTrayIcons _trayIcons = new ImpsTrayIcons();

        private static Icon _iconAway;
        private static Icon _iconBusy;
        private static Icon _iconInvisible;
        private static Icon _iconOffline;
        private static Icon _iconOnline;
        private static Icon _iconSysMsg;

        private ImpsTrayIcons()
        {
            Init();
        }

        /// <summary>
        /// The five presence icons are converted from PNG images, while the system-message icon
        /// loads directly from an .ico resource.
        /// </summary>
        private void Init()
        {
            _iconOnline     = ImpsResources.GetIconFromImage("PresenceIcons.user_online.png");
            _iconBusy       = ImpsResources.GetIconFromImage("PresenceIcons.user_busy.png");
            _iconAway       = ImpsResources.GetIconFromImage("PresenceIcons.user_away.png");
            _iconOffline    = ImpsResources.GetIconFromImage("PresenceIcons.offline.png");
            _iconInvisible  = ImpsResources.GetIconFromImage("PresenceIcons.user_invisible.png");
            _iconSysMsg     = ImpsResources.GetIcon("TrayIcons.tray_sysmsg.ico");
        }

        /// <summary>
        /// Each getter returns the icon Init stored, and the first access to a static field forces
        /// the initializer above to run.
        /// </summary>
        public static Icon Away
        {
            get { return _iconAway; }
        }

        public static Icon Busy
        {
            get { return _iconBusy; }   
        }

        public static Icon Invisible
        {
            get { return _iconInvisible; }
        }

        public static Icon OffLine
        {
            get { return _iconOffline; }
        }

        public static Icon Online
        {
            get { return _iconOnline; }
        }

        public static Icon SysMsg
        {
            get { return _iconSysMsg; }
        }
    }
}
