/*
 * Keeps the locally remembered login accounts in an in-memory XML tree. The tree holds an Accounts
 * list of Account elements keyed by id, a Mappings list of mobile numbers with their sids, and a
 * LatestAccount element holding the last used id. The tree is loaded through the persistent
 * manager by LoadFromLocal, which needs SetPersistentManager to have been called, or is created
 * empty on first access. The update methods edit it and set _modified, and SaveToLocal writes the
 * tree back only while that flag is set. AccountData is the in-memory view of one account; it
 * holds the password encrypted by its own RandomEncryptor and decrypts it on every read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Common;
using Imps.Client.Utils.Cryptography;

namespace Imps.Client.Core
{
    public static class UserAccounts
    {
        public const string NN_UserConfig = "ImpsConfiguration";
        public const string NN_UserConfig_Startup = "Startup";
        public const string NN_UserConfig_Accounts = "Accounts";
        public const string NN_UserConfig_Accounts_Item = "Account";
        public const string NN_UserConfig_LatestAccount = "LatestAccount";
        public const string NN_UserConfig_Mappings = "Mappings";
        public const string NN_UserConfig_Mappings_Item = "Mapping";

        public const string AN_Id = "id";
        public const string AN_Password = "password";
        public const string AN_EncryptPassword = "EncryptPassword";
        public const string AN_AutoStartup = "auto-start";
        public const string AN_AutoLogin = "auto-login";
        public const string AN_MobileNo = "mobile-no";
        public const string AN_Sid = "sid";
        public const string AN_Presence = "presence";

        /// <summary>
        /// Chosen once in the AccountData constructor from the id and never changed afterwards,
        /// even if Id is reassigned.
        /// </summary>
        public enum AccountType
        {
            SID,
            MobileNo,
            Unknown
        }

        public class AccountData
        {
            public AccountType  AccountType
            {
                get { return _accountType; }
            }
            /// <summary>
            /// Each AccountData has its own encryptor, and _password is only decrypted through this
            /// same object. The constructor assigns it before calling the Password setter. If the
            /// order were reversed, Encrypt would throw on the null field, the catch in
            /// EncodePassword would run, and the password would be kept unencrypted.
            /// </summary>
            readonly Imps.Client.Utils.Cryptography.RandomEncryptor _encryptor;
            public AccountData(string id)
                : this(id, string.Empty, false)
            { }

            public AccountData(string id, string pass, bool autoLogin)
                : this(id, pass, autoLogin, Imps.Common.MainPresence.Online)
            { }
            /// <summary>
            /// Stored as an int, so presence values outside the MainPresence members round-trip
            /// through PresenceValue unchanged. The default is Online.
            /// </summary>
            int _presence = (int)Imps.Common.MainPresence.Online;
            AccountType _accountType = AccountType.Unknown;
            public AccountData(string id, string pass, bool autoLogin,Imps.Common.MainPresence mp)
            {
                _encryptor = new RandomEncryptor();
                _id = id;
                this.Password = pass;
                _autoLogin = autoLogin;
                _presence = (int)mp;
                try
                {
                    long sid;
                    // A non-numeric or empty id leaves sid at 0, and the type then depends on what
                    // IsSelmelinMobileNo returns for 0. If that call throws, the catch leaves the
                    // type as Unknown.
                    long.TryParse(id, out sid);
                    if (ImpsHelper.IsSelmelinMobileNo(sid))
                    {
                        _accountType = AccountType.MobileNo;
                    }
                    else
                        _accountType = AccountType.SID;
                }
                catch
                {

                }
            }

            string _id;
            public string Id
            {
                get { return _id; }
                internal set { _id = value; }
            }

            /// <summary>
            /// If encryption throws, the plain password is stored as is.
            /// </summary>
            void EncodePassword(string password)
            {
                try
                {
                    _password = _encryptor.Encrypt(password);
                }
                catch
                {
                    _password = password;
                }
            }

            /// <summary>
            /// When Decrypt throws, the stored string is returned unchanged. This is the path by
            /// which a password that EncodePassword kept unencrypted can still come back.
            /// </summary>
            string DecodePassword()
            {
                try
                {
                    return _encryptor.Decrypt(_password);
                }
                catch
                {
                    return _password;
                }
            }

            string _password;
            public string Password
            {
                get { return DecodePassword(); }
                internal set { EncodePassword(value); }
            }

            bool _autoLogin;
            public bool AutoLogin
            {
                get { return _autoLogin; }
                internal set { _autoLogin = value; }

            }

            public int PresenceValue
            {
                get { return _presence; }
                internal set { _presence = value; }
            }
        }

        /// <summary>
        /// These statics are shared by every method for the whole process: the tree root, the
        /// persistence back end, and the dirty flag.
        /// </summary>
        static XmlNode _acccountsNode;
        static IPersistentManager _persistentMgr;
        /// <summary>
        /// Set by the account, latest-id and mapping update methods, and cleared only after
        /// SaveToLocal has written the tree.
        /// </summary>
        static bool _modified = false;

        static AccountData _lastestAccount = null;
        public static AccountData LastestAccount
        {
            get
            {
                return _lastestAccount;
            }
            set
            {
                _lastestAccount = value;
            }
        }

        /// <summary>
        /// The account is cleared on failure before it is written, so the stored element drops
        /// the password and auto-login state. LatestId is also set, so
        /// SaveToLocal always has _modified true and saves.
        /// </summary>
        public static void TrySaveLastestAccount(bool success)
        {
            if (_lastestAccount != null)
            {
                if (!success)
                {
                    _lastestAccount.AutoLogin = false;
                    _lastestAccount.Password = string.Empty;
                }
                AddUpdateAccountElement(_lastestAccount);
                LatestId = _lastestAccount.Id ;
                SaveToLocal();
            }
        }

        public static void SetPersistentManager(IPersistentManager mgr)
        {
            _persistentMgr = mgr;
        }

        /// <summary>
        /// If LoadFromLocal has not supplied a node, an "AccountsData" element in a fresh
        /// XmlDocument becomes the root. A later LoadFromLocal replaces it.
        /// </summary>
        static XmlNode XmlNodeRoot
        {
            get
            {
                if (_acccountsNode == null) 
                {
                    XmlDocument doc = new XmlDocument();
                    _acccountsNode = XmlHelper.AppendChildElement(doc, "AccountsData");
                }
                return _acccountsNode;
            }
        }

        /// <summary>
        /// Missing child sections are created on first access, so this getter never returns null.
        /// Merely reading, for example through LatestId on an empty tree, adds empty elements
        /// without setting _modified.
        /// </summary>
        static XmlNode XmlNodeAccounts
        {
            get
            {
                XmlNode node = XmlNodeRoot;

                XmlNode subNode = node.SelectSingleNode(NN_UserConfig_Accounts);

                if (subNode == null)
                {
                    subNode = XmlHelper.AppendChildElement(node, NN_UserConfig_Accounts);
                }
                return subNode; 
            }
        }

        static XmlNode XmlNodeMappings
        {
            get
            {
                XmlNode node = XmlNodeRoot;

                XmlNode subNode = node.SelectSingleNode(NN_UserConfig_Mappings);

                if (subNode == null)
                {
                    subNode = XmlHelper.AppendChildElement(node, NN_UserConfig_Mappings);
                }
                return subNode; 
            }
        }

        static XmlNode XmlNodeLatest
        {
            get
            {
                XmlNode node = XmlNodeRoot;

                XmlNode subNode = node.SelectSingleNode(NN_UserConfig_LatestAccount);

                if (subNode == null)
                {
                    subNode = XmlHelper.AppendChildElement(node, NN_UserConfig_LatestAccount);
                }
                return subNode; 
            }
        }


        public static void LoadFromLocal()
        {
            // _persistentMgr must already be set, or this throws NullReferenceException. Loading
            // replaces the whole in-memory tree but leaves _modified as it was.
            _persistentMgr.LoadAccountsData(LoadAccountData);
        }

        public static void SaveToLocal()
        {
            if (!_modified)
                return;
            _persistentMgr.SaveLocalAccountsData(
                delegate(XmlNode section)
                {
                    // Only the root's InnerXml is copied into the section the manager supplies.
                    // The locally created "AccountsData" root element itself is never written, and
                    // a tree that was never created saves as empty.
                    section.InnerXml = _acccountsNode == null? string.Empty : _acccountsNode.InnerXml;
                }
                );
            _modified = false;
        }

        static void LoadAccountData(XmlNode node)
        {
            _acccountsNode = node;
        }

        static XmlElement FindAccountElement(string id)
        {
            XmlNode parent = XmlNodeAccounts;
            if (parent == null)
                return null;

            // Looks only at direct Account children of Accounts. For id "123" the query is
            // Account[@id='123'].
            return parent.SelectSingleNode(string.Format("{0}[@{1}='{2}']", NN_UserConfig_Accounts_Item, AN_Id, id)) as XmlElement;
        }

        static XmlElement FindMappingElement(string mobileNo)
        {
            XmlNode parent = XmlNodeMappings;
            if (parent == null)
                return null;

            return parent.SelectSingleNode(string.Format("{0}[@{1}='{2}']", NN_UserConfig_Mappings_Item, AN_MobileNo, mobileNo)) as XmlElement;
        }

        /// <summary>
        /// Removes only the sid attribute and leaves the Mapping element with its mobile-no, so
        /// GetMappedSid then returns 0. This method does not set _modified, so the change is
        /// written only by a save that another change triggers.
        /// </summary>
        public static bool EraseMappedSid(string mobileNo)
        {
            if (string.IsNullOrEmpty(mobileNo))
                return false;

            XmlElement elem = FindMappingElement(mobileNo);
            if (elem == null)
                return false;

            XmlAttribute attrib = elem.Attributes[AN_Sid];
            if (attrib == null)
                return false;

            elem.Attributes.Remove(attrib);

            return true;
        }

        public static bool EraseAccountElement(string id)
        {
            XmlElement elem = FindAccountElement(id);
            if (elem == null)
                return false;

            XmlNodeAccounts.RemoveChild(elem);

            // If the erased account was the latest one, the latest id is blanked so LatestId
            // returns empty.
            XmlNode latestNode = XmlNodeLatest;
            if (latestNode != null)
            {
                string idLatest = XmlHelper.ReadXmlAttributeString(latestNode, AN_Id);
                if (id == idLatest)
                {
                    XmlHelper.SetNodeAttribute(latestNode, AN_Id, string.Empty);
                }
            }
            _modified = true;

            return true;
        }

        public static void EraseLatestAccountPassword()
        {
            // Saves only when a password attribute was actually removed.
            if (EraseAccountPassword(LatestId))
                SaveToLocal();
            
        }

        public static bool EraseAccountPassword(string id)
        {
            XmlElement elem = FindAccountElement(id);
            if (elem == null)
                return false;

            // The legacy password attribute is looked at first and EncryptPassword second. The
            // method returns false when the attribute it finds first is empty. Otherwise it
            // removes that attribute and also any EncryptPassword attribute, so an element holding
            // both loses both.
            XmlAttribute at = elem.Attributes[AN_Password];
            if (at == null)
                at = elem.Attributes[AN_EncryptPassword];
            if (at == null)
                return false;

            if (at.Value.Length <= 0)
                return false;

            elem.Attributes.Remove(at);
            elem.RemoveAttribute(AN_EncryptPassword);
            _modified = true;

            return true;
        }

        public static bool SetAccountAutoLogin(string id, bool autoLogin)
        {
            XmlElement elem = FindAccountElement(id);
            if (elem == null)
                return false;

            XmlAttribute at = elem.Attributes[AN_AutoLogin];
            // Turning auto-login on always writes "1" and marks the tree changed. Turning it off
            // returns false without marking anything when no attribute is present.
            if (autoLogin) 
            {
                XmlHelper.SetNodeAttribute(elem, AN_AutoLogin, "1");
            }
            else
            {
                if (at == null)
                    return false;

                elem.Attributes.Remove(at);
            }
            _modified = true;
            return true;
        }

        public static bool AddUpdateAccountElement(AccountData ad)
        {
            // Creates the Account element when it is missing, and then rewrites its password,
            // auto-login and presence attributes from ad.
            XmlElement elem = FindAccountElement(ad.Id);
            if (elem == null)
            {
                XmlNode parent = XmlNodeAccounts;
                elem = XmlHelper.AppendChildElement(parent, NN_UserConfig_Accounts_Item);
                XmlHelper.SetNodeAttribute(elem, AN_Id, ad.Id);
            }

            //密码加密
            string encryptPassword = ad.Password ?? string.Empty;
            // When not limited, the value from ad.Password is stored as EncryptPassword and the
            // legacy password attribute is dropped. An empty password removes EncryptPassword but
            // leaves any legacy attribute. When limited, the value goes through SecurityHelper
            // into the password attribute, and any EncryptPassword is left untouched. GetAccount
            // prefers EncryptPassword when it is non-empty.
            if (!FuncLimitedSetting.SSIEncryptLoginLimited )
            {
                if (!string.IsNullOrEmpty(encryptPassword))
                {
                    XmlHelper.SetNodeAttribute(elem, AN_EncryptPassword, encryptPassword);
                    elem.RemoveAttribute(AN_Password);
                }
                else
                {
                    elem.RemoveAttribute(AN_EncryptPassword);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(encryptPassword))
                {
                    XmlHelper.SetNodeAttribute(elem, AN_Password, EncryptPassword(encryptPassword));
                }
                else
                {
                    elem.RemoveAttribute(AN_Password);
                }
            }

            if (ad.AutoLogin)
                XmlHelper.SetNodeAttribute(elem, AN_AutoLogin, "1");
            else
                elem.RemoveAttribute(AN_AutoLogin);
            // Online is stored as the absence of the attribute, matching GetAccount's default. Any
            // other value, for example 400, is written as an integer.
            if (ad.PresenceValue != (int)MainPresence.Online)
                XmlHelper.SetNodeAttributeInt32(elem, AN_Presence, ad.PresenceValue );
            else
                elem.RemoveAttribute(AN_Presence);

            _modified = true;
            return true;
        }

        public static bool AddUpdateAccountMappingElement(string mobileNo, long sid)
        {
            // The sid is compared as a string. A newly appended element has no attributes, so the
            // old values read empty and the comparison fails.
            string sSid = sid.ToString();

            XmlElement elem = FindMappingElement(mobileNo);
            if (elem == null)
            {
                XmlNode parent = XmlNodeMappings;
                elem = XmlHelper.AppendChildElement(parent, NN_UserConfig_Mappings_Item);
            }

            string oldMobileNo = XmlHelper.ReadXmlAttributeString(elem, AN_MobileNo);
            string oldSid = XmlHelper.ReadXmlAttributeString(elem, AN_Sid);

            // Returns false, leaving _modified unchanged, only when both the mobile number and the
            // sid already match.
            if (mobileNo == oldMobileNo && sSid == oldSid)
                return false;   //mapping exists, and value are not changed

            XmlHelper.SetNodeAttribute(elem, AN_MobileNo, mobileNo);
            XmlHelper.SetNodeAttribute(elem, AN_Sid, sSid);

            _modified = true;
            return true;
        }

        /// <summary>
        /// Stores any id without validation and always reports success. The LatestId getter is what
        /// filters out ids that are not valid.
        /// </summary>
        public static bool UpdateLatestAccountElement(string id)
        {
            XmlNode lastest = XmlNodeLatest;
            XmlHelper.SetNodeAttribute(lastest, AN_Id, id);

            _modified = true;

            return true;
        }

        /// <summary>
        /// Returns 0 when there is no mapping, when the sid attribute is missing, or when reading
        /// it throws.
        /// </summary>
        public static long GetMappedSid(string mobileNo)
        {
            XmlNode elem = FindMappingElement(mobileNo);
            if (elem == null)
                return 0L;

            long sid = 0L;
            try
            {
                sid = XmlHelper.ReadXmlAttributeInt64(elem, AN_Sid, 0L);
            }
            catch
            {  }

            return sid;
        }

        public static AccountData GetAccount(string id)
        {
            AccountData ad = null;

            // Returns null when no Account element has this id.
            XmlNode elem = FindAccountElement(id);
            if (elem != null)
            {
                ad = new AccountData(id);
                ad.Password = XmlHelper.ReadXmlAttributeString(elem, AN_EncryptPassword);

                //兼容老版本
                if (string.IsNullOrEmpty(ad.Password))
                {
                    string tmpPass = XmlHelper.ReadXmlAttributeString(elem, AN_Password);
                    if (!string.IsNullOrEmpty(tmpPass))
                    {
                        ad.Password = User.DoHashPassword(Encoding.UTF8.GetBytes(DecryptPassword(tmpPass)));
                    }
                }


                ad.AutoLogin = XmlHelper.ReadXmlAttributeBoolean(elem, AN_AutoLogin, false);
                ad.PresenceValue = XmlHelper.ReadXmlAttributeInt32(elem, AN_Presence, (int)MainPresence.Online);
            }

            return ad;
        }

        public static string[] EnumAccounts()
        {
            // Keeps document order and silently drops ids that parse as neither a sid nor a mobile
            // number.
            XmlNodeList list = XmlNodeAccounts.SelectNodes(NN_UserConfig_Accounts_Item);
            List<string> ids = new List<string>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                string id = XmlHelper.ReadXmlAttributeString(list[i], AN_Id);
                long sididcandidate;
                if (Imps.Utils.ImpsHelper.TryParseSidOrSelmelinMobileNo(id, out sididcandidate))
                    ids.Add(id);
            }
            return ids.ToArray();
        }

        public static string LatestId
        {
            get
            {
                string id = XmlHelper.ReadXmlAttributeString(XmlNodeLatest, AN_Id );
                long sidcandidate;
                // A stored id that parses as neither a sid nor a mobile number, including an empty
                // one, is reported as the empty string.
                if (Imps.Utils.ImpsHelper.TryParseSidOrSelmelinMobileNo(id, out sidcandidate))
                    return id;
                else
                    return string.Empty;
            }
            set
            {
                // Goes through UpdateLatestAccountElement, so every assignment marks the tree
                // changed even when the id is the same.
                UpdateLatestAccountElement(value);
            }
        }

        public static bool AutoLoginEnabled
        {
            get
            {
                string id = LatestId;
                if (id.Length <= 0)
                    return false;

                AccountData ad = GetAccount(id);
                if (ad == null)
                    return false;

                // Reports only whether the latest account has a non-empty stored password. The
                // auto-login attribute is not consulted here.
                return ad.Password.Length > 0 ;
            }
        }

        public static string LaststAccountNewPassword
        {
            // Write-only. It does nothing when there is no valid latest id, no matching account,
            // or an unchanged password. It updates only the in-memory tree, so SaveToLocal is
            // still needed to persist the change.
            set
            {
                string id = LatestId;
                if (id.Length <= 0)
                    return;

                AccountData ad = GetAccount(id);
                if (ad == null)
                    return;
                if (ad.Password == value)
                    return;
                ad.Password = value;
                AddUpdateAccountElement(ad);
            }
        }

        public static bool LatestAccountAutoLogin
        {
            get
            {
                string id = LatestId;
                if (id.Length <= 0)
                    return false;

                AccountData ad = GetAccount(id);

                return ad != null && ad.AutoLogin;
            }
            // Same guards as the password setter above. It rewrites the whole account element and
            // does not save.
            set
            {
                string id = LatestId;
                if (id.Length <= 0)
                    return;

                AccountData ad = GetAccount(id);
                if (ad == null)
                    return;
                if (ad.AutoLogin == value)
                    return;
                ad.AutoLogin = value;
                AddUpdateAccountElement(ad);
            }
        }

        static string EncryptPassword(string plain)
        {
            return Imps.Client.Utils.SecurityHelper.EncryptPassword(plain);
        }

        static string DecryptPassword(string text)
        {
            // Any failure yields an empty string, so callers cannot tell an undecryptable value
            // from an empty one.
            try
            {
                return Imps.Client.Utils.SecurityHelper.DecryptPassword(text);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
