/*
 * Reads settings stored as XML files whose root element carries a StoreMode attribute. When that
 * attribute is "1", the root's inner XML is a string compressed by GZipHelper, and it is expanded
 * before the requested node is found or created by path. Each kind of file has its own lock
 * object, and GetXmlNodeFromFile holds the one passed to it only while it loads the file from
 * disk. Directory paths for history, portraits and window data are kept in fields and exposed
 * through properties, with TempDir derived from the window directory.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using Imps.Common;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Client.Core;

namespace Imps.Client.Pc
{
    public class PersistentManager : IPersistentManager{
        /// <summary>
        /// Name of the root attribute that selects how the rest of the file is stored;
        /// GetXmlNodeFromFile treats the value "1" as compressed content and any other value as
        /// empty.
        /// </summary>
        private const string XA_StoreMode = "StoreMode";
        private const string XN_RootConfig = "ImpsConfiguration";
        private const string XN_SystemConfig = "SystemConfiguration";
        private const string XN_UserConfig = "UserConfiguration";
        private string _dirHistory;
        private string _dirImps;
        private string _dirMyContactPortrait;
        private string _dirMyUsedGroupPortrait;
        private string _dirMyUsedPortrait;
        private string _dirWin;
        private IFrameworkWindow _host;
        private string _pathCfgImps;
        private string _pathCfgWnd;
        private string _pathContacts;
        private string _pathPermissions;
        private string _pathPersonalGroups;
        private string _pathPGroupCategorys;
        private string _pathPlugins;
        private string _pathRecentBuddies;
        private string _pathScheduleSms;
        private string _pathUserInfo;
        private long _userId;
        /// <summary>
        /// One lock per settings file; the caller passes the matching object to GetXmlNodeFromFile,
        /// so loads of the same file run one at a time while different files can load at once.
        /// </summary>
        private object _syncObjCfgImps = new object();
        private object _syncObjCfgWnd = new object();
        private object _syncObjContacts = new object();
        private object _syncObjPermissions = new object();
        private object _syncObjPlugins = new object();
        private object _syncObjPortraits = new object();
        private object _syncObjRecentBuddies = new object();
        private object _syncObjUserInfo = new object();
        private object _syncPgroups = new object();
        private object _syncScheduleSms = new object();

        public PersistentManager(IFrameworkWindow host) {
        }

        /// <summary>
        /// Tries to decompress; if decompression throws or yields an empty string, the input is
        /// returned unchanged, so text that was never compressed still comes back as usable XML.
        /// </summary>
        private static string DecodeMode1(string text) {
            string str = string.Empty;
            try {
                str = GZipHelper.DecompressString(text);
            } catch { str = string.Empty; }
            if (!string.IsNullOrEmpty(str)) {
                return str;
            }
            return text;
        }

        public void DelById(string userId) {
        }

        public void DelChatHistoryById(string userId) {
        }

        public void DelContactsInfoById(string userId) {
        }

        public void DelPermissionById(string userId) {
        }

        public void DelPluginsCfgById(string userId) {
        }

        public void DelPortraitsById(string userId) {
        }

        public void DelUserCfgById(string userId) {
        }

        public void DelUserInfoById(string userId) {
        }

        private void DoLoadData(PersistentDelegate load, string filename, string xpath, object syncObj) {
        }

        private void DoLoadData(PersistentDelegate load, string filename, string xpath, object syncObj, bool verify) {
        }

        private void DoSaveData(PersistentDelegate save, string filename, string xpath, object syncObj) {
        }

        /// <summary>
        /// Any exception from compression is swallowed and an empty string comes back, so the
        /// caller must check for that result.
        /// </summary>
        private static string EncodeMode1(string text) {
            try {
                return GZipHelper.CompressString(text);
            } catch { }
            return string.Empty;
        }

        /// <summary>
        /// Yields null when the file is missing, has no root element or has no StoreMode attribute:
        /// those returns are fixed as null before the finally block runs, so the node it builds is
        /// discarded. Otherwise it yields the whole document when xpath is empty, or the node at
        /// xpath, created if absent.
        /// </summary>
        private XmlNode GetXmlNodeFromFile(string filename, string xpath, object syncObj) {
            XmlDocument xml = new XmlDocument();
            // Clearing the resolver stops the parser from fetching any external DTD or entity the
            // file refers to.
            xml.XmlResolver = null;
            XmlNode rootConfig = null;
            try {
                if (!File.Exists(filename)) {
                    return rootConfig;
                }
                // The lock covers only the disk read; after that the XmlDocument is local to this
                // call, so the rest of the work needs no lock.
                lock (syncObj) {
                    xml.Load(filename);
                }
                XmlNode storeMode = xml.DocumentElement;
                if (storeMode == null) {
                    return rootConfig;
                }
                XmlAttribute attr = storeMode.Attributes[XA_StoreMode];
                if (attr == null) {
                    return rootConfig;
                }
                // Assigning the decoded string to InnerXml parses it back into child nodes under
                // the same root element.
                if (attr.Value == "1") {
                    string text = storeMode.InnerXml;
                    storeMode.InnerXml = DecodeMode1(text);
                    // Only the first child is checked: a leading text node left by decoding is
                    // dropped, so the first child is an element.
                    if (storeMode.FirstChild is XmlText) {
                        storeMode.RemoveChild(storeMode.FirstChild);
                    }
                    // The requested node is built here, as a value returned from try is set before finally runs.
                    return string.IsNullOrEmpty(xpath) ? (XmlNode)xml : XmlHelper.MakeSureChildPathExists(xml, xpath);
                }
                // For any StoreMode other than "1", for example "0", the root's content is
                // discarded, so the finally block creates the requested path fresh and the caller
                // gets an empty node.
                storeMode.InnerXml = string.Empty;
            } catch {
            } finally {
                // The catch swallows load, decode and parse errors, and this block still builds
                // the result from whatever the document then holds; it also runs after the mode
                // "1" return, but that returned value is already fixed.
                if (string.IsNullOrEmpty(xpath)) {
                    rootConfig = xml;
                } else {
                    rootConfig = XmlHelper.MakeSureChildPathExists(xml, xpath);
                }
            }
            return rootConfig;
        }

        /// <summary>
        /// Deletes recursively; errors such as a file in use are ignored, so a partly deleted
        /// directory can remain.
        /// </summary>
        private void InnerDelSingleDir(string dir) {
            if (Directory.Exists(dir)) {
                try {
                    Directory.Delete(dir, true);
                } catch {
                }
            }
        }

        private void InnerDelSingleFileById(string userId, string filename) {
        }

        public void LoadAccountsData(PersistentDelegate load) {
        }

        public void LoadById(long userId) {
        }

        public void LoadContacts(PersistentDelegate load) {
        }

        public void LoadImpsUserConfig(PersistentDelegate load) {
        }

        public void LoadPermissions(PersistentDelegate load) {
        }

        public void LoadPersonalGroupCategorys(PersistentDelegate load) {
        }

        public void LoadPersonalGroups(PersistentDelegate load) {
        }

        public void LoadPluginData(string pluginName, PersistentDelegate load) {
        }

        /// <summary>
        /// Always returns no image and a crc of 0, so callers must handle a null portrait.
        /// </summary>
        public Image LoadPortrait(IicUri uri, out int crc) {
            crc = 0;
            return null;
        }

        public void LoadRecentBuddies(PersistentDelegate load) {
        }

        public void LoadScheduleSmses(PersistentDelegate load) {
        }

        public void LoadSubscribedServiceInfos(PersistentDelegate load) {
        }

        public void LoadSystemConfig(PersistentDelegate load) {
        }

        public void LoadUserInfo(PersistentDelegate load) {
        }

        public void LoadWindowsUserCfg(PersistentDelegate load) {
        }

        public void SaveContacts(PersistentDelegate save) {
        }

        public void SaveImpsUserConfig(PersistentDelegate save) {
        }

        public void SaveLocalAccountsData(PersistentDelegate save) {
        }

        public void SavePermissions(PersistentDelegate save) {
        }

        public void SavePersonalGroupCategorys(PersistentDelegate save) {
        }

        public void SavePersonalGroups(PersistentDelegate save) {
        }

        public void SavePluginData(string pluginName, PersistentDelegate save) {
        }

        /// <summary>
        /// Returns true for every call, whatever the arguments.
        /// </summary>
        public bool SavePortrait(IicUri uri, Image portrait, int crc) {
            return true;
        }

        public void SaveRecentBuddies(PersistentDelegate save) {
        }

        public void SaveScheduleSmses(PersistentDelegate save) {
        }

        public void SaveSubscribedServiceInfos(PersistentDelegate save) {
        }

        public void SaveSystemConfig(PersistentDelegate save) {
        }

        public void SaveUserInfo(PersistentDelegate save) {
        }

        public void SaveWindowsUserCfg(PersistentDelegate save) {
        }

        public string BaseDirForCurrentPortrait {
            get {
                return "";
            }
        }

        public string BaseDirForGroupPortrait {
            get {
                return _dirMyUsedGroupPortrait;
            }
            set {
                _dirMyUsedGroupPortrait = value;
            }
        }

        public string BaseDirForHistory {
            get {
                return _dirHistory;
            }
            set {
                _dirHistory = value;
            }
        }

        public string BaseDirForImps {
            get { return _dirImps; }
        }

        public string BaseDirForMyUsedPortrait {
            get { return _dirMyUsedPortrait; }
            set {
                _dirMyUsedPortrait = value;
            }
        }

        public string BaseDirForPortrait {
            get { return _dirMyContactPortrait; }
        }

        public string BaseDirForWindows {
            get { return _dirWin; }
        }

        /// <summary>
        /// The suffix is appended directly, so _dirWin must end with a backslash: "C:\\W\\" gives
        /// "C:\\W\\Temp\\", while a null _dirWin gives just "Temp\\".
        /// </summary>
        public string TempDir {
            get { return (_dirWin + "Temp\\"); }
        }

        public long UserId {
            get { return _userId; }
        }
    }
}
