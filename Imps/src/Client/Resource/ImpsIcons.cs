/*
 * Exposes the client's shared images and icons as static read-only properties, each backed by a
 * static field loaded from an embedded resource through ImpsResources. Resource names under the
 * Icons and Images prefixes are passed as written. Most fields use GetImage, the PNG- and
 * .ico-based icons use GetIconFromImage, and only the logo uses GetIcon. Nothing loads lazily or
 * reloads: every getter returns the same object on each call, so all callers share one instance,
 * and disposing it in one place affects every other user. Several properties expose fields under
 * different names, so check the field-to-property mapping before renaming either.
 */
using System.Drawing;

namespace Imps.Client.Resource
{
    /// <summary>
    /// Every member is static, so callers reach the resources through the type name rather than
    /// through an instance.
    /// </summary>
    public class ImpsIcons
    {
        private const string _ourDir = "Icons";
        /// <summary>
        /// These initializers all run during type initialization, so the first access to any
        /// property loads every resource listed here at once.
        /// </summary>
        private static Image _AddBuddy = ImpsResources.GetImage("Icons.addbudy_16.png");
        private static Image _AddBuddy_24 = ImpsResources.GetImage("Images.AddBuddy_24.png");
        /// <summary>
        /// Builds an Icon from an .ico resource through GetIconFromImage, unlike Logo, which loads
        /// its .ico through GetIcon.
        /// </summary>
        private static Icon _AddBuddyIcon = ImpsResources.GetIconFromImage("Icons.addbuddy.ico");
        /// <summary>
        /// Icons built from PNG resources, such as this one, Email, ExportContact, Help and
        /// ImportContact, also go through GetIconFromImage.
        /// </summary>
        private static Icon _Authorization = ImpsResources.GetIconFromImage("Icons.authorization.png");
        private static Image _black = ImpsResources.GetImage("Icons.black.png");
        private static Image _blade = ImpsResources.GetImage("Icons.blade.png");
        private static Image _blue = ImpsResources.GetImage("Icons.blue.png");
        private static Image _ClearText = ImpsResources.GetImage("Icons.cleartext.png");
        /// <summary>
        /// Fields with a 64 suffix hold the large images returned by ConfirmImage, ErrorImage,
        /// InfoImage and WarningImage.
        /// </summary>
        private static Image _confirmImage64 = ImpsResources.GetImage("Icons.confirm_64.png");
        private static Image _CrbtToBuddy = ImpsResources.GetImage("Icons.my_crbt.png");
        private static Image _CrbtToBuddyIl = ImpsResources.GetImage("Images.CrbtToBuddyIl.png");
        private static Image _CrbtToMe = ImpsResources.GetImage("Icons.contact_crbt.png");
        private static Image _CrbtToMeIl = ImpsResources.GetImage("Images.CrbtToMeIL.png");
        private static Image _Delete = ImpsResources.GetImage("Icons.del.png");
        private static Image _DisplayMode = ImpsResources.GetImage("Icons.displaymode_16.png");
        private static Icon  _Email = ImpsResources.GetIconFromImage("Icons.email_16.png");
        private static Image _ErrorImage = ImpsResources.GetImage("Icons.error.png");
        private static Image _errorImage64 = ImpsResources.GetImage("Icons.error_64.png");
        private static Icon _ExportContact = ImpsResources.GetIconFromImage("Icons.export.png");
        private static Image _green = ImpsResources.GetImage("Icons.green.png");
        private static Icon _Help = ImpsResources.GetIconFromImage("Icons.help.png");
        private static Image _Import = ImpsResources.GetImage("Images.Import_24.png");
        private static Icon _ImportContact = ImpsResources.GetIconFromImage("Icons.import.png");
        private static Image _InfoIcon = ImpsResources.GetImage("Icons.info_16.png");
        private static Image _infoImage64 = ImpsResources.GetImage("Icons.info_64.png");
        /// <summary>
        /// The loading animations are GIF resources under the Images prefix; Loading32 returns the
        /// one named loading1.
        /// </summary>
        private static Image _loading2 = ImpsResources.GetImage("Images.Loading2.gif");
        private static Image _loading32 = ImpsResources.GetImage("Images.loading1.gif");
        private static Image _loadingFailed = ImpsResources.GetImage("Images.LoadFailed.gif");
        private static Icon _logo = ImpsResources.GetIcon("Icons.logo.ico");
        private static Image _logopng = ImpsResources.GetImage("Icons.logopng.png");
        private static Image _mail = ImpsResources.GetImage("Icons.mail.png");
        private static Image _Match = ImpsResources.GetImage("Images.Match_24.png");
        private static Image _oriange = ImpsResources.GetImage("Icons.oriange.png");
        /// <summary>
        /// The only bitmap resource here; every other Image field is loaded from a PNG or GIF.
        /// </summary>
        private static Image _PG_BackGround = ImpsResources.GetImage("Images.PG_background.bmp");
        /// <summary>
        /// PG_ fields back two naming styles: background and blocked states keep PG_ property
        /// names, while manager, online, offline, reject and waiting images are exposed only under
        /// PGroup names.
        /// </summary>
        private static Image _PG_Manager = ImpsResources.GetImage("Icons.PG_Manager.png");
        private static Image _PG_OffBlocked = ImpsResources.GetImage("Icons.PG_OffBlocked.png");
        private static Image _PG_Offline = ImpsResources.GetImage("Icons.PG_Offline.png");
        private static Image _PG_OnBlocked = ImpsResources.GetImage("Icons.PG_OnBlocked.png");
        private static Image _PG_Online = ImpsResources.GetImage("Icons.PG_Online.png");
        private static Image _PG_Reject = ImpsResources.GetImage("Icons.PG_Reject.png");
        private static Image _PG_SuperManager = ImpsResources.GetImage("Icons.PG_SuperManager.png");
        private static Image _PG_Waiting = ImpsResources.GetImage("Icons.PG_Waiting.png");
        private static Image _PhoneStutusIVR = ImpsResources.GetImage("Icons.phonestatus_ivr.png");
        private static Image _PhoneStutusOffline = ImpsResources.GetImage("Icons.phonestatus_offline.png");
        private static Image _PhoneStutusOnline = ImpsResources.GetImage("Icons.phonestatus_online.png");
        private static Image _pink = ImpsResources.GetImage("Icons.pink.png");
        private static Image _red = ImpsResources.GetImage("Icons.red.png");
        private static Image _registMail = ImpsResources.GetImage("Icons.registMail.png");
        private static Image _Update = ImpsResources.GetImage("Icons.update.png");
        private static Image _warningImage64 = ImpsResources.GetImage("Icons.warning_64.png");
        private static Image _yellow = ImpsResources.GetImage("Icons.yellow.png");

        public static Image AddBuddy
        {
            get { return _AddBuddy; }
        }

        /// <summary>
        /// Returns the _24 add-buddy resource from the Images prefix, while AddBuddy returns the
        /// _16 resource from Icons.
        /// </summary>
        public static Image AddBuddy_24
        {
            get { return _AddBuddy_24; }
        }
        public static Icon AddBuddyIcon
        {
            get { return _AddBuddyIcon; }
        }
        public static Icon Authorization
        {
            get { return _Authorization; }
        }

        public static Image Black
        {
            get { return _black; }
        }

        public static Image Blade
        {
            get { return _blade; }
        }

        public static Image Blue
        {
            get { return _blue; }
        }

        public static Image ClearText
        {
            get { return _ClearText; }
        }

        /// <summary>
        /// Returns the _64 confirm image; no smaller confirm image is defined alongside it.
        /// </summary>
        public static Image ConfirmImage
        {
            get { return _confirmImage64; }
        }

        public static Image CrbtToBuddy
        {
            get { return _CrbtToBuddy; }
        }

        /// <summary>
        /// The Il variants of the Crbt images come from the Images prefix, the plain ones from
        /// Icons.
        /// </summary>
        public static Image CrbtToBuddyIl
        {
            get { return _CrbtToBuddyIl; }
        }

        public static Image CrbtToMe
        {
            get { return _CrbtToMe; }
        }

        public static Image CrbtToMeIl
        {
            get { return _CrbtToMeIl; }
        }

        public static Image Delete
        {
            get { return _Delete; }
        }

        public static Image DisplayMode
        {
            get { return _DisplayMode; }
        }

        public static Icon Email
        {
            get { return _Email; }
        }

        /// <summary>
        /// Despite its name this returns an Image, the small error.png, whereas ErrorImage returns
        /// error_64.png.
        /// </summary>
        public static Image ErrorIcon
        {
            get { return _ErrorImage; }
        }

        public static Image ErrorImage
        {
            get { return _errorImage64; }
        }

        public static Icon ExportContact
        {
            get { return _ExportContact; }
        }
        public static Image Green
        {
            get { return _green; }
        }

        public static Icon Help
        {
            get { return _Help; }
        }

        public static Image Import
        {
            get { return _Import; }
        }

        public static Icon ImportContact
        {
            get { return _ImportContact; }
        }

        /// <summary>
        /// Like ErrorIcon, this is an Image of the small info resource, paired with InfoImage for
        /// the _64 one.
        /// </summary>
        public static Image InfoIcon
        {
            get { return _InfoIcon; }
        }

        public static Image InfoImage
        {
            get { return _infoImage64; }
        }

        public static Image Loading2
        {
            get { return _loading2; }
        }

        public static Image Loading32
        {
            get { return _loading32; }
        }

        public static Image LoadingFailed
        {
            get { return _loadingFailed; }
        }

        /// <summary>
        /// The only member loaded with GetIcon; LogoPng holds the PNG form of the logo as an Image.
        /// </summary>
        public static Icon Logo
        {
            get { return _logo; }
        }

        public static Image LogoPng
        {
            get { return _logopng; }
        }

        public static Image Mail
        {
            get { return _mail; }
        }

        public static Image Match
        {
            get { return _Match; }
        }

        public static Image Oriange
        {
            get { return _oriange; }
        }

        public static Image PG_BackGround
        {
            get { return _PG_BackGround; }
        }

        public static Image PG_OffBlocked
        {
            get { return _PG_OffBlocked; }
        }

        public static Image PG_OnBlocked
        {
            get { return _PG_OnBlocked; }
        }

        /// <summary>
        /// Maps the group-ability state to the PG_Online image, just as PGroupHasNoGroupAbility
        /// maps to PG_Offline.
        /// </summary>
        public static Image PGroupHasGroupAbility
        {
            get { return _PG_Online; }
        }

        public static Image PGroupHasNoGroupAbility
        {
            get { return _PG_Offline; }
        }

        public static Image PGroupManager
        {
            get { return _PG_Manager; }
        }

        public static Image PGroupReject
        {
            get { return _PG_Reject; }
        }

        public static Image PGroupSuperManager
        {
            get { return _PG_SuperManager; }
        }

        /// <summary>
        /// Returns the PG_Waiting image under the WaitReply name.
        /// </summary>
        public static Image PGroupWaitReply
        {
            get { return _PG_Waiting; }
        }

        public static Image PhoneStutusIVR
        {
            get { return _PhoneStutusIVR; }
        }

        public static Image PhoneStutusOffline
        {
            get { return _PhoneStutusOffline; }
        }

        public static Image PhoneStutusOnline
        {
            get { return _PhoneStutusOnline; }
        }

        public static Image Pink
        {
            get { return _pink; }
        }

        public static Image Red
        {
            get { return _red; }
        }

        public static Image RegistMail
        {
            get { return _registMail; }
        }

        public static Image Update
        {
            get { return _Update; }
        }

        /// <summary>
        /// Returns the _64 warning image; unlike error and info, no small warning image is defined
        /// here.
        /// </summary>
        public static Image WarningImage
        {
            get { return _warningImage64; }
        }

        /// <summary>
        /// The color-named properties Black, Blue, Green, Oriange, Pink, Red and Yellow each return
        /// the Icons resource with the same name.
        /// </summary>
        public static Image Yellow
        {
            get { return _yellow; }
        }
    }
}
