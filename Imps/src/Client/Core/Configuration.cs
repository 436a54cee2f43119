/*
 * Loads a user's system settings and user settings from XML and writes them back, going through
 * the owner's PersistentManager for three separate stores: system config, IMPS user config and
 * window-level user config. Each Load method hands the manager a PersistentDelegate that walks the
 * XML node it receives and dispatches child elements by name into SystemSetting or UserSetting.
 * Each Save method hands the manager an anonymous delegate that replaces the node's inner XML with
 * the current serialized settings. CommitChanges pushes pending user-setting changes through
 * UserSetting and turns any exception into a logged false result.
 */
using System;

using System.Text;
using System.Xml;
using Imps.Utils;
using Imps.Client.Utils;
using Imps.Client.Base;
using Imps.Base.Sipc;


namespace Imps.Client.Core
{
    public class Configuration : ICommittable
    {
        /// <summary>
        /// 固化在客户端的设置
        /// </summary>
        private static FixedClientSetting _fixedClientSetting = FixedClientSetting.Instance;

        //process setting
        private SystemSetting _sysSetting;

        private UserSetting _userSetting;

        private User _owner;

        /// <summary>
        /// A null owner is rejected with an exception, because every load and save reaches the
        /// stores through the owner's PersistentManager.
        /// </summary>
        public Configuration(User owner)
        {
            if (owner == null)
            {
                throw new NullReferenceException("owner");
            }
            _owner = owner;
            _userSetting = new UserSetting(owner);
            _sysSetting = new SystemSetting();
            // Resets both setting objects to their defaults, so values left out of a later load
            // stay at their defaults instead of being left unset.
            this.Clear();
        }

        public static FixedClientSetting FixedClientSetting
        {
            get { return _fixedClientSetting; }
        }

        #region Property

        public UserSetting UserSetting
        {
            get { return _userSetting; }
        }
        public SystemSetting SystemSetting
        {
            get { return _sysSetting; }
        }

        /// <summary>
        /// The XML must parse, or LoadXml throws; a document without a top-level config element
        /// yields null, which LoadSysSetting treats as nothing to load.
        /// </summary>
        public void InitSysSetting(string strXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXml);
            LoadSysSetting(doc.SelectSingleNode("config"));
        }

        /// <summary>
        /// Also passed as the callback for LoadSysCfg, so it receives whatever node the persistent
        /// manager supplies, possibly null.
        /// </summary>
        public void LoadSysSetting(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                return;
            }

            // Child elements with names not listed below are skipped without error.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "service-no":
                        _sysSetting.InitSvcNo(node);
                        break;
                    case "parameters":
                        _sysSetting.InitParameters(node);
                        break;
                    case "servers":
                        _sysSetting.InitSvrUriSetting(node);
                        break;
                    case "http-applications":
                        _sysSetting.InitHttpSvrUriSetting(node);
                        break;
                    case "hints":
                        _sysSetting.InitHintsSetting(node);
                        break;
                    case "client-config":
                        _sysSetting.InitSysClientConfig(node);
                        break;
                }
            }
            // The Navigator and ClientVersion attributes on the root node are applied after the
            // child sections, and only when present, so an absent attribute keeps the current
            // value.
            if (xmlNode.Attributes["Navigator"] != null)
            {
                _sysSetting.NavigatorServerUri = xmlNode.Attributes["Navigator"].Value;
            }
            if (xmlNode.Attributes["ClientVersion"] != null)
            {
                _sysSetting.ClientVersion = xmlNode.Attributes["ClientVersion"].Value;
            }
        }

        /// <summary>
        /// Used both as the local-store callback in LoadImpsUserCfg and to apply the server's
        /// results node after SetPersonalConfig succeeds, so it has to accept both shapes of input.
        /// </summary>
        public void LoadUserSetting(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                return;
            }

            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "config":
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            switch (attr.Name)
                            {
                                case "version":
                                    {
                                        int version = 0;
                                        // If the value does not parse, TryParse leaves version at
                                        // 0, and 0 is stored.
                                        int.TryParse(attr.Value, out version);
                                        _userSetting.CfgVersion = version;
                                        break;
                                    }
                                case "save-message":
                                    {
                                        // Only the text "1" gives true; any other number or
                                        // unparseable text gives false.
                                        bool value = UserSetting.String2Boolean(attr.Value);
                                        _userSetting.ConversationSetting.SaveMessages = value;
                                        break;
                                    }
                                // save-mms and experience are written by UserSetting.ToString but
                                // are deliberately not read back.
                                case "save-mms":
                                    break;
                                case "experience":
                                    break;

                            }
                        }
                        break;
                    case "custom-config":
                        if (node.Attributes["version"] != null)
                        {
                            int version = 0;
                            int.TryParse(node.Attributes["version"].Value, out version);
                            _userSetting.CustomerCfgVersion = version;
                        }

                        // The custom-config text is the GZip-compressed string built by
                        // UserSetting.GetCompressedCfgString; decompressing it and assigning it as
                        // InnerXml turns it back into child elements that InitCustomerCfgNode can
                        // walk.
                        node.InnerXml = GZipHelper.DecompressString(node.InnerText);
                        InitCustomerCfgNode(node);
                        break;
                    case "local-config":
                        InitLocalCfgNode(node);
                        break;
                    case "SkinName":
                        _userSetting.SkinSetting.CurrentSkinName = new ProposedData<string>(node.InnerText);
                        break;
                    // These flags are written with bool.ToString as True or False, which
                    // bool.Parse reads back; any other text makes Parse throw, and the flag then
                    // falls back to false.
                    case "HiddenTab":
                        try
                        {
                            _userSetting.HiddenTab = bool.Parse(node.InnerText);
                        }
                        catch
                        {
                            _userSetting.HiddenTab = false;
                        }
                        break;
                    case "HiddenMsgType":
                        try
                        {
                            _userSetting.HiddenMsgType = bool.Parse(node.InnerText);
                        }
                        catch
                        {
                            _userSetting.HiddenMsgType = false;
                        }
                        break;
                    case "HiddenBanner":
                        try
                        {
                            _userSetting.HiddenBanner = bool.Parse(node.InnerText);
                        }
                        catch
                        {
                            _userSetting.HiddenBanner = false;
                        }
                        break;
                    case "ColorSetting":
                        try
                        {
                            _userSetting.ColorSetting = node.InnerText;
                        }
                        catch
                        {
                            _userSetting.ColorSetting = string.Empty;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Reads the local-config element written by UserSetting.LocalToString, which holds the
        /// conversation and main-window values that are kept only on this machine.
        /// </summary>
        private void InitLocalCfgNode(XmlNode LocalCfgNode)
        {
            if (LocalCfgNode == null)
            {
                return;
            }
            foreach (XmlNode node in LocalCfgNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "ConversationSetting":
                        _userSetting.ConversationSetting.LoadLocalUserCfg(node);
                        break;
                    case "MainWindowSetting":
                        _userSetting.MainWindowSetting.LoadLocalUserCfg(node);
                        break;
                }
            }
        }
        /// <summary>
        /// Applies each section of the decompressed custom config to its matching setting object;
        /// element names not listed below are ignored.
        /// </summary>
        private void InitCustomerCfgNode(XmlNode CusCfgNode)
        {
            if (CusCfgNode == null)
            {
                return;
            }

            foreach (XmlNode node in CusCfgNode.ChildNodes)
            {

                switch (node.Name)
                {
                    case "MainWindowSetting":
                        _userSetting.MainWindowSetting.LoadXml(node);
                        break;
                    case "ConversationSetting":
                        _userSetting.ConversationSetting.LoadXml(node);
                        break;
                    case "SensorSetting":
                        _userSetting.SensorSetting.LoadXml(node);
                        break;
                    case "TipWindowSetting":
                        _userSetting.NotifyWinodwSetting.LoadXml(node);
                        break;
                    case "MoodPhrases":
                        _userSetting.MoodPhrases.LoadXml(node);
                        break;
                    case "AutoReplies":
                        _userSetting.InitAutoReplies(node);
                        break;
                    case "LongSMSSetting":
                        _userSetting.InitLongSmsSetting(node);
                        break;
                    case "CustomerPresences":
                        _userSetting.CustomPresences.LoadXml(node);
                        break;
                }
            }
        }

        /// <summary>
        /// Callback for LoadWndUserCfg that reads the window-level file written by SaveWndUserCfg.
        /// </summary>
        private void LoadWindowsUserSetting(XmlNode wndNode)
        {
            if (wndNode == null)
            {
                return;
            }
            foreach (XmlNode node in wndNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "MainWindowSetting":
                        _userSetting.MainWindowSetting.LoadWndXml(node);
                        break;
                    case "ConversationSetting":
                        _userSetting.ConversationSetting.LoadWndXml(node);
                        break;
                    case "NetworkSetting":
                        _userSetting.NetworkSetting.LoadXml(node);
                        break;
                    case "SoundSetting":
                        _userSetting.SoundSetting.LoadWndXml(node);
                        break;
                    case "SystemSetting":
                        // The SystemSetting element exists only when SaveWndUserCfg wrote it, so
                        // an absent element leaves RecordMyLog unchanged, and an absent record-log
                        // attribute reads as false.
                        _sysSetting.RecordMyLog = XmlHelper.ReadXmlAttributeBoolean(node, "record-log", false);
                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Writes all three stores in sequence; a missing persistent manager throws at the first
        /// step, and nothing is written.
        /// </summary>
        public void SaveAll()
        {
            this.SaveSysCfg();
            this.SaveUserCfg();
            this.SaveWndUserCfg();
        }

        /// <summary>
        /// Each Save method throws when the owner has no persistent manager, and does nothing
        /// inside the callback if the manager passes a null node.
        /// </summary>
        public void SaveSysCfg()
        {
            if (_owner.PersistentManager == null)
            {
                throw new NullReferenceException();
            }

            _owner.PersistentManager.SaveSystemConfig(delegate(XmlNode xmlNode)
                 {
                     if (xmlNode == null)
                     {
                         return;
                     }
                     XmlHelper.SetNodeAttribute(xmlNode, "Navigator", _sysSetting.NavigatorServerUri);
                     // An empty ClientVersion is filled from the fixed client setting before it is
                     // written, so _sysSetting also keeps that value after the save.
                     if (string.IsNullOrEmpty(_sysSetting.ClientVersion))
                     {
                         _sysSetting.ClientVersion = _fixedClientSetting.Version;
                     }
                     XmlHelper.SetNodeAttribute(xmlNode, "ClientVersion", _sysSetting.ClientVersion);
                     // Replaces every child of the node with the SystemSetting serialization; the
                     // two attributes set above are left as they are.
                     xmlNode.InnerXml = _sysSetting.ToString();
                 });
        }
        public void SaveUserCfg()
        {
            if (_owner.PersistentManager == null)
            {
                throw new NullReferenceException();
            }
            _owner.PersistentManager.SaveImpsUserConfig(delegate(XmlNode xmlNode)
               {
                   if (xmlNode == null)
                   {
                       return;
                   }
                   // LocalToString adds the display flags, skin and local-only sections to the
                   // content that is also sent to the server.
                   xmlNode.InnerXml = _userSetting.LocalToString();
               });
        }
        public void SaveWndUserCfg()
        {

            if (_owner.PersistentManager == null)
            {
                throw new NullReferenceException();
            }


            _owner.PersistentManager.SaveWindowsUserCfg(delegate(XmlNode xmlNode)
            {
                if (xmlNode == null)
                {
                    return;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append(_userSetting.ToWndUserXml());
                // The record-log element is written only when logging is on; loading then finds it
                // missing and reads it as false.
                if (_sysSetting.RecordMyLog)
                {
                    sb.AppendFormat("<{0} {1}=\"{2}\"/>", "SystemSetting", "record-log", _sysSetting.RecordMyLog);
                }
                xmlNode.InnerXml = sb.ToString();
            });
        }

        public void Clear()
        {
            _sysSetting.Clear();
            _userSetting.Clear();
        }
        /// <summary>
        /// Clears only the server-synchronized user values and leaves the window-level and system
        /// values as they are.
        /// </summary>
        public void ClearImpsUserCfg()
        {
            _userSetting.ClearImpsUserCfg();
        }
        public void ClearWndUserCfg()
        {
            _userSetting.ClearWndUserCfg();
        }
        public void ClearSysCfg()
        {
            _sysSetting.Clear();
        }
        /// <summary>
        /// Loads only the system and IMPS user stores; the window-level store is loaded separately
        /// through LoadWndUserCfg.
        /// </summary>
        public void LoadAll()
        {
            this.LoadSysCfg();
            this.LoadImpsUserCfg();
        }
        public void LoadSysCfg()
        {
            _owner.PersistentManager.LoadSystemConfig(new PersistentDelegate(LoadSysSetting));
        }
        public void LoadImpsUserCfg()
        {
            _owner.PersistentManager.LoadImpsUserConfig(new PersistentDelegate(LoadUserSetting));
        }
        public void LoadWndUserCfg()
        {
            _owner.PersistentManager.LoadWindowsUserCfg(new PersistentDelegate(LoadWindowsUserSetting));
        }
        /// <summary>
        /// Returns true whenever no exception is thrown, including when nothing was pending or the
        /// user was not logged on, because CommitProposedProperties simply returns in those cases.
        /// </summary>
        public bool CommitChanges(AsyncBizOperation op)
        {
            try
            {
                _userSetting.CommitProposedProperties(op);
                return true;
            }
            catch (Exception ex)
            {
                ClientLogger.WriteException(ex);
                return false;
            }
        }
    }
}
