/*
 * Keeps the user's global permission values and per-contact permission values in step with the
 * server over SIP. The get methods send "S" requests with the GetGlobalPermission or
 * GetContactPermission events. The set methods send only proposed values. Get responses, set
 * responses carrying a new version, server "permission" notifies and local storage loads all pass
 * through InnerLoadXmlNode, which updates the version, the global values and the contact values
 * and then recomputes contacts' final values. Initialization loads the cached copy, then fetches
 * global and then all-contact permissions in sequence. _hasGotPermission records whether that
 * chain finished, so AsyncRetry can restart it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Core.Login;
using Imps.Client.Resource;
using Imps.Client.Utils;
using Imps.Common;
using Imps.Common.Permission;
using Imps.Utils;

namespace Imps.Client.Core
{
    public class PermissionManager : ICommittable
    {
        /// <summary>
        /// Source of SIP requests, the contact list, fixed permission settings and persistence; the
        /// constructor also subscribes to its notify event.
        /// </summary>
        private User _owner;
        /// <summary>
        /// Last version attribute read by InnerLoadXmlNode; the set-response handlers compare
        /// incoming versions against it to skip reloading.
        /// </summary>
        private string _permissionVersion;
        /// <summary>
        /// Built lazily by the UserGlobalPermission getter; null means it is rebuilt from the fixed
        /// settings' defaults on the next read.
        /// </summary>
        private PermissionDict _globalPermission;
        /// <summary>
        /// Set to true only when both the global fetch and the all-contact fetch in
        /// AsyncGetGlobalAndContactPermissions succeed; AsyncInitialize resets it and AsyncRetry
        /// reads it.
        /// </summary>
        private bool _hasGotPermission = false;

         public PermissionManager(User owner)
        {
            _owner = owner;
            _owner.SipNotifyReceived += new EventHandler<SipRequestReceivedEventArgs>(_owner_SipNotifyReceived);
         }

        void _owner_SipNotifyReceived(object sender, SipRequestReceivedEventArgs e)
        {
            SipRequest req = e.Request;

            // Only the "permission" event is processed; notifies with any other event value are
            // ignored by this manager.
            switch (req.Message.Event.Value)
            {

                case "permission":
                    Notify_Permission(req);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Read from the owner's configuration on every access; it maps each point name to its
        /// PermissionPoint (default value and global flag).
        /// </summary>
        internal PermissionSetting FixedPermissionSetting
        {
            get { return _owner.Configuration.SystemSetting.PermissionSetting; }
        }

        public PermissionDict UserGlobalPermission
        {
            get
            {
                // 处理globalpermisson为空的情况
                if (_globalPermission == null)
                {
                    // Rebuilds from the fixed settings, keeping only global points, each with its
                    // default value passed to ProposedData. Example: three fixed points, two of
                    // them global, give a dictionary of two entries holding those two defaults.
                    _globalPermission = new PermissionDict();
                    foreach (KeyValuePair<PermissionPointName, PermissionPoint> kv in FixedPermissionSetting)
                    {
                        // 只使用全局的授权属性
                        if (kv.Value.IsGlobal)
                        {
                            PermissionPointValue ppv = new PermissionPointValue(kv.Value);
                            ppv.Value = new ProposedData<int>(kv.Value.DefaultValue);
                            _globalPermission.Add(ppv);                                
                        }
                    }

                    _globalPermission.Sort();
                }

                return _globalPermission;
            }
            // LoadLocalStorage assigns null here on failure, so the next read rebuilds the
            // dictionary from defaults.
            set
            {
                _globalPermission = value;
            }
        }

        /// <summary>
        /// Builds a fresh dictionary for the nine listed points. None of them has a contact value,
        /// so each final value comes from the global setting or the point default through
        /// CalcContactFinalPointValue.
        /// </summary>
        public ContactPermissionDict GetDefaultContactPermission(Contact contact)
        {
            ContactPermissionDict dict = new ContactPermissionDict(contact);

             // InnerGetDefaultPointValue leaves Value null, so the contact-value branch of
             // CalcContactFinalPointValue is skipped for every entry.
             dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Birthday));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Business));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Contact));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Email));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Identity));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Ivr));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Location));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Phone));
            dict.Add(InnerGetDefaultPointValue(contact, PermissionPointName.Presence));

            dict.Sort();
            return dict;
        }

        public string PermissionVersion
        {
            get { return _permissionVersion; }
            internal set { _permissionVersion = value; }
        }
       
        #region 获取授权及其处理方法

        /// <summary>
        /// Throws on a null or empty strObject; otherwise it always returns true once the request
        /// is sent. op travels as the request context and is signalled by the response handler.
        /// </summary>
        public bool AsyncGetUserGlobalPermission(string strObject, AsyncBizOperation op)
        {
            if (strObject == null || strObject.Length == 0)
                throw new ArgumentException("strObject 参数为空");

            SipRequest req = _owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetGlobalPermission"));

            StringWriter sr = new StringWriter();

            // Body is a single permissions element whose objects attribute is strObject, for
            // example "all" as passed by AsyncGetGlobalAndContactPermissions.
            XmlHelper.CreateXmlWriterForSipRequest(sr, null, (XmlWriter writer, object context) =>
            {
                writer.WriteStartElement("permissions");
                writer.WriteAttributeString("objects", strObject);
                writer.WriteEndElement();
            });

            req.Message.Body = sr.ToString();
            sr.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            
            req.Context = op;
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(getUserGlobalPermission_FinalResponseReceived);
            _owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// OK with a body: parses, loads, saves and signals success. OK with an empty body: signals
        /// success and changes nothing. Non-OK: handed to ErrorHelper without signalling op.
        /// Exceptions go to ErrorHelper.HandleException.
        /// </summary>
        void getUserGlobalPermission_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)(resp.Request.Context);

            try
            {
                if (resp.IsOK)
                {
                    string body = resp.Message.Body;

                    // An empty OK body still counts as success, and the current values and local
                    // storage are left as they are.
                    if (body.Length > 0)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(body);

                        // The permissions node is looked up as a child of the root element, not as
                        // the root itself.
                        XmlNode permNode = doc.DocumentElement.SelectSingleNode("permissions");
                        if (permNode == null)
                        {
                            LogHelper.LogReceivedSipMessage(resp);
                            _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetGlobalPermissionFailed), op);
                            return;
                        }

                        InnerLoadXmlNode(permNode);

                        // Saving right after loading keeps the cached copy equal to what the
                        // server just returned.
                        SaveLocalStorage();

                        if (op != null) op.FireSuccessedInUiThread(EventArgs.Empty);
                        User.TryCallReceiveMessageOnOp(op);
                    }
                    else
                    {
                        if (op != null) op.FireSuccessedInUiThread(EventArgs.Empty);
                        User.TryCallReceiveMessageOnOp(op);
                    }
                }
                else
                {
                    // 处理错误
                    ErrorHelper.HandleReceivedErrorResponse(resp);

                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns false for a null contact; otherwise it asks for every object ("all") of that one
        /// contact's raw URI.
        /// </summary>
        public bool AsyncGetContactPermission(Contact contact, AsyncBizOperation op)
        {
            if (contact == null)
                return false;

            return AsyncGetContactsPermission(new string[] { contact.Uri.Raw }, "all", op);
        }

        /// <summary>
        /// Returns false and sends nothing when uriArray or obj is empty, logging a fatal error;
        /// otherwise it returns true after sending.
        /// </summary>
        public bool AsyncGetContactsPermission(string[] uriArray, string obj, AsyncBizOperation op)
        {
            if (uriArray.Length == 0)
            {
                LogHelper.LogFatalError("AsyncGetContactPermission,uriArray为空");

                return false;
            }

            if (obj.Length == 0)
            {
                LogHelper.LogFatalError("AsyncGetContactPermission,obj为空");
                return false;
            }

            SipRequest req = _owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetContactPermission"));
            req.Context = op;

            StringWriter sr = new StringWriter();

            XmlHelper.CreateXmlWriterForSipRequest(sr, null, (XmlWriter writer,object context) =>
            {
                writer.WriteStartElement("permissions");
                // all is "0" here, so only the listed URIs are sent; AsyncGetAllContactPermission
                // writes "1" and lists none.
                writer.WriteAttributeString("all", "0");
                writer.WriteAttributeString("objects", obj);

                // URIs that fail IicUri validation or are not in the contact list are skipped
                // silently. If every URI is skipped, the request still goes out with an empty
                // permissions element.
                for (int i = 0; i < uriArray.Length; i++)
                {
                    string uri = uriArray[i];

                    IicUri iicuri = new IicUri(uri);
                    if (!iicuri.IsValid)
                        continue;

                    Contact c = _owner.ContactList.Contacts[uri];
                    if (c == null)
                        continue;

                    writer.WriteStartElement("permission");
                    writer.WriteAttributeString("uri", uri);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            });

            req.Message.Body = sr.ToString();
            sr.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(getContactsPermission_FinalResponseReceived);
            _owner.SendSipMessage(req);
            return true;
        }


        // context可能为null，需要注意
        void getContactsPermission_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)(resp.Request.Context);

            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);

                switch (resp.Message.StatusCode)
                {
                    case 400:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed_400), op);
                        break;

                    case 404:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed_404), op);
                        break;

                    case 500:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed_500), op);
                        break;

                    default:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed), op);
                        break;
                }

                return;
            }

            XmlDocument doc = new XmlDocument();
            // Unlike the global getter, a parse exception is not caught here.
            doc.LoadXml(resp.Message.Body.Trim());

            XmlNode permNode = doc.DocumentElement.SelectSingleNode("permissions");
            if (permNode == null)
            {
                LogHelper.LogReceivedSipMessage(resp);

                _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed), op);
                return;
            }

            InnerLoadXmlNode(permNode);

            SaveLocalStorage();
            if (op != null) op.FireSuccessedInUiThread(EventArgs.Empty);
            User.TryCallReceiveMessageOnOp(op);
        }

        /// <summary>
        /// Returns false when obj is empty; otherwise it requests obj for every contact at once
        /// with all="1" and no URI list.
        /// </summary>
        public bool AsyncGetAllContactPermission(string obj, AsyncBizOperation op)
        {
            if (obj.Length == 0)
            {
                LogHelper.LogFatalError("AsyncGetContactPermission,obj为空");
                return false;
            }

            SipRequest req = _owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetContactPermission"));
            req.Context = op;

            StringWriter sr = new StringWriter();

            XmlHelper.CreateXmlWriterForSipRequest(sr, null, (XmlWriter writer, object context) =>
            {
                writer.WriteStartElement("permissions");
                writer.WriteAttributeString("all", "1");
                writer.WriteAttributeString("objects", obj);
                writer.WriteEndElement();
            });
            req.Message.Body = sr.ToString();
            sr.Dispose();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(getAllContactsPermission_FinalResponseReceived);
            _owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// Same flow as getContactsPermission_FinalResponseReceived: OK responses are loaded, saved
        /// and signalled, and failures are mapped to a message by status code and reported through
        /// op.
        /// </summary>
        void getAllContactsPermission_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)(resp.Request.Context);

            if (resp.IsOK)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(resp.Message.Body.Trim());

                XmlNode permNode = doc.DocumentElement.SelectSingleNode("permissions");
                if (permNode == null)
                {
                    LogHelper.LogReceivedSipMessage(resp);

                    _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed), op);
                    return;
                }

                InnerLoadXmlNode(permNode);

                SaveLocalStorage();
                if (op != null) op.FireSuccessedInUiThread(EventArgs.Empty);
                User.TryCallReceiveMessageOnOp(op);



                return;
            }


            LogHelper.LogReceivedSipMessage(resp);

            switch (resp.Message.StatusCode)
            {
                case 400:
                    _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed_400), op);
                    break;

                case 404:
                    _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed_404), op);
                    break;

                case 500:
                    _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed_500), op);
                    break;

                default:
                    _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed), op);
                    break;
            }

            return;


        }

        #endregion


        #region 设置授权及其处理方法

        /// <summary>
        /// An empty result from GetProposedValues means nothing was edited. The method then returns
        /// true without sending a request and without signalling op.
        /// </summary>
        internal bool AsyncSetUserGlobalPermission(AsyncBizOperation op)
        {
            string newValues = UserGlobalPermission.GetProposedValues();
            if (String.IsNullOrEmpty(newValues))
                return true;
            
            SipRequest req = _owner.CreateSipRequest("S");

            req.Message.AddHeader(new SipcEventHeader("SetGlobalPermission"));
            req.Context = op;


            StringWriter sr = new StringWriter();


            XmlHelper.CreateXmlWriterForSipRequest(sr, null, (XmlWriter writer, object context) =>
            {
                writer.WriteStartElement("permissions");
                // The values attribute carries the proposed values exactly as GetProposedValues
                // serialized them.
                writer.WriteAttributeString("values", newValues);
                writer.WriteEndElement();
            });

            req.Message.Body = sr.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(SetUserGlobalPermission_FinalResponseReceived);
            _owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// On success, the returned permissions are reloaded and saved only when their version
        /// differs from the current one.
        /// </summary>
        void SetUserGlobalPermission_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;

            AsyncBizOperation op = (AsyncBizOperation)(resp.Request.Context);

            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);

                switch (resp.Message.StatusCode)
                {
                    case 400:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetUserGlobalPermissionFailed_400), op);
                        break;

                    case 404:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetUserGlobalPermissionFailed_404), op);
                        break;

                    case 500:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetUserGlobalPermissionFailed_500), op);
                        break;

                    default:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed), op);
                        break;
                }

                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resp.Message.Body);

            XmlNode permNode = doc.DocumentElement.SelectSingleNode("permissions");
            if (permNode == null)
            {
                LogHelper.LogReceivedSipMessage(resp);

                _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_GetContactPermissionFailed), op);
                return;
            }

            string ver = XmlHelper.ReadXmlAttributeString(permNode, "version");

            // 如果是旧版本，则不更新
            if ((ver.Length <= 0) || (ver == PermissionVersion))
                return;

            InnerLoadXmlNode(permNode);
            
            SaveLocalStorage();
        }

        /// <summary>
        /// Passes the whole contact collection; AsyncSetContactsPermission keeps only contacts with
        /// customized permissions and pending proposals.
        /// </summary>
        public bool AsyncSetAllContactsPermission(AsyncBizOperation op)
        {
            return AsyncSetContactsPermission(_owner.ContactList.Contacts, op);
        }

        /// <summary>
        /// Throws on null, then wraps the contact in a one-element list so that single and bulk
        /// sets share one path.
        /// </summary>
        public bool AsyncSetContactPermission(Contact contact, AsyncBizOperation op)
        {
            if (contact == null)
                throw new ArgumentNullException("contact");

            List<Contact> list = new List<Contact>(1);
            list.Add(contact);



            return AsyncSetContactsPermission(list, op);
        }

        /// <summary>
        /// Builds the body by hand as args/permissions/permission. It adds one entry per contact
        /// that has customized permissions and non-empty proposed values. It returns true whether
        /// or not anything is sent.
        /// </summary>
        bool AsyncSetContactsPermission(ICollection<Contact> contacts, AsyncBizOperation op)
        {
            if (contacts == null || contacts.Count == 0)
                return true;

            bool isUnchanged = true;

            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;

            writer.WriteStartElement("args");
            writer.WriteStartElement("permissions");

            foreach (Contact contact in contacts)
            {
                // Contacts without customized permissions, or with no proposed values, are left
                // out; isUnchanged stays true when none qualify.
                if (contact.HasCustimizedPermissions)
                {
                    string prposedValues = contact.Permissions.GetProposedValues();
                    if (String.IsNullOrEmpty(prposedValues))
                        continue;

                    isUnchanged = false;

                    writer.WriteStartElement("permission");
                    writer.WriteAttributeString("uri", contact.Uri.Raw);
                    writer.WriteAttributeString("values", prposedValues);
                    writer.WriteEndElement();
                    
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.Flush();
            writer.Close();

            // The writer has already been flushed and closed, so the StringWriter holds the
            // complete XML when ToString is read below.
            if (isUnchanged)
                return true;

            SipRequest req = _owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("SetContactPermission"));
            req.Context = op;
            req.Message.Body = sw.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req);

            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(SetContactOrContactsPermission_FinalResponseReceived);
            _owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// Uses an "as" cast, so a context that is not an AsyncBizOperation becomes null. Failures
        /// are mapped by status code, and success reloads only on a new version.
        /// </summary>
        void SetContactOrContactsPermission_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;

            AsyncBizOperation op = resp.Request.Context as AsyncBizOperation;

            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);

                switch (resp.Message.StatusCode)
                {
                    case 400:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetContactPermissionFailed_400), op);
                        break;

                    case 404:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetContactPermissionFailed_404), op);
                        break;

                    case 500:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetContactPermissionFailed_500), op);
                        break;

                    default:
                        _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetContactPermissionFailed), op);
                        break;
                }

                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resp.Message.Body.Trim());

            XmlNode permNode = doc.DocumentElement.SelectSingleNode("permissions");
            if (permNode == null)
            {
                LogHelper.LogReceivedSipMessage(resp);

                _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Permission.Msg_SetContactPermissionFailed), op);
                return;
            }

            // 如果是旧版本的授权通知，则不更新
            string ver = XmlHelper.ReadXmlAttributeString(permNode, "version");
            // An empty version, or one equal to PermissionVersion, leaves the current values and
            // local storage untouched.
            if ((ver.Length <= 0) || (ver == PermissionVersion))
                return;

            InnerLoadXmlNode(permNode);

            SaveLocalStorage();
        }

        #endregion


        /// <summary>
        /// Reads the permissions node under the root's event child and loads it, but does not save
        /// to local storage. Any failure is only logged, including a missing event node or a parse
        /// error.
        /// </summary>
        internal void Notify_Permission(SipRequest req)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(req.Message.Body);

                XmlNode node = doc.DocumentElement.SelectSingleNode("event");
                XmlNode permNode = node.SelectSingleNode("permissions");
                InnerLoadXmlNode(permNode);
            }
            catch (Exception e)
            {
                ClientLogger.WriteBizOperation("处理授权改变通知", e.ToString(), 20, 0);
            }
        }

        /// <summary>
        /// Holds the contact list's SyncRoot while recomputing, so the collection is not enumerated
        /// while another holder of that lock changes it.
        /// </summary>
        void UpdateAllContactPermissions()
        {
            lock (this._owner.ContactList.Contacts.SyncRoot)
            {
                foreach (Contact contact in this._owner.ContactList.Contacts)
                {
                    TryUpdateContactPermissions(contact);
                }
            }
        }

        /// <summary>
        /// Only contacts with customized permissions are recomputed; each of their point values
        /// gets a new FinalValue.
        /// </summary>
        internal void TryUpdateContactPermissions(Contact contact)
        {
            if (contact.HasCustimizedPermissions)
            {
                foreach (PermissionPointValue ppPair in contact.Permissions)
                {
                    CalcContactFinalPointValue(contact, ppPair);
                }
            }
        }

        /// <summary>
        /// The new point value has a null Value, so its final value is resolved from the global
        /// setting or the point default.
        /// </summary>
        PermissionPointValue InnerGetDefaultPointValue(Contact contact, PermissionPointName name)
        {
            PermissionPoint pp = this.FixedPermissionSetting[name];
            PermissionPointValue ppv = new PermissionPointValue(pp);

            CalcContactFinalPointValue(contact, ppv);
            return ppv;
        }

        /// <summary>
        /// Resolves in priority order. First, the contact's own value when it converts to a
        /// non-negative int. Second, for global points, the user's global value adjusted by buddy
        /// status. Third, the point's default.
        /// </summary>
        internal void CalcContactFinalPointValue(Contact contact, PermissionPointValue ppv)
        {
            // 先以联系人值为有效值
            if (ppv.Value != null && (int)ppv.Value >= 0)
            {
                ppv.FinalValue = ppv.Value.OriginalValue;
                return;
            }

            // 全局授权，则查询全局授权值
            if (ppv.PermissionPoint.IsGlobal)
            {
                // 判断是不是好友或手机好友，否则为非好友
                bool isBuddy = ((contact.Type == ContactType.Buddy)
                    || (contact.Type == ContactType.MobileBuddy));

                // Uses OriginalValue of the global entry, not any proposed value, so unsent edits
                // to global permissions do not change contacts' final values.
                int globalPermissionValue = this.UserGlobalPermission[ppv.PermissionPoint.PointName].Value.OriginalValue;
                if (ppv.PermissionPoint.PointName == PermissionPointName.Contact)
                {
                    // Example: a global Reject still yields Approve for a Buddy contact, and
                    // yields Reject for a non-buddy.
                    if (globalPermissionValue == (int)PermissionValue_Contact.Approve || isBuddy)
                        ppv.FinalValue = (int)PermissionValue_Contact.Approve;
                    else
                        ppv.FinalValue = (int)PermissionValue_Contact.Reject;
                }
                else if (ppv.PermissionPoint.PointName == Imps.Common.Permission.PermissionPointName.Ivr)
                {
                    // Resolves the global IVR choice to Allow, Apply or Reject by buddy status.
                    // For example, BuddyAllow_ElseApply gives Apply for a non-buddy. A value
                    // outside these cases leaves FinalValue unchanged.
                    switch ((Imps.Common.Permission.PermissionValue_Ivr)globalPermissionValue)
                    {
                        case Imps.Common.Permission.PermissionValue_Ivr.Allow:
                            ppv.FinalValue = (int)PermissionValue_Ivr.Allow;
                            break;
                        case Imps.Common.Permission.PermissionValue_Ivr.Apply:
                            ppv.FinalValue = (int)PermissionValue_Ivr.Apply;
                            break;
                        case Imps.Common.Permission.PermissionValue_Ivr.BuddyAllow_ElseApply:
                            ppv.FinalValue = (int)(isBuddy ? PermissionValue_Ivr.Allow : PermissionValue_Ivr.Apply);
                            break;
                        case Imps.Common.Permission.PermissionValue_Ivr.BuddyAllow_ElseReject:
                            ppv.FinalValue = (int)(isBuddy ? PermissionValue_Ivr.Allow : PermissionValue_Ivr.Reject);
                            break;
                        case Imps.Common.Permission.PermissionValue_Ivr.BuddyApply_ElseReject:
                            ppv.FinalValue = (int)(isBuddy ? PermissionValue_Ivr.Apply : PermissionValue_Ivr.Reject);
                            break;
                        case Imps.Common.Permission.PermissionValue_Ivr.Reject:
                            ppv.FinalValue = (int)PermissionValue_Ivr.Reject;
                            break;
                    }

                }
                else
                    ppv.FinalValue = globalPermissionValue;

                return;
            }

            // 都不是，则设置为默认值
            ppv.FinalValue = ppv.PermissionPoint.DefaultValue;
        }

        /// <summary>
        /// Hands InnerSaveXmlNode to the persistence layer as the writer callback. Exceptions are
        /// logged and swallowed, so a failed save never interrupts the response handlers that call
        /// this.
        /// </summary>
        public void SaveLocalStorage()
        {
            try
            {
                _owner.PersistentManager.SavePermissions(this.InnerSaveXmlNode);
            }
            catch (Exception e)
            {
                LogHelper.LogException(e);
            }
        }

        /// <summary>
        /// Feeds the cached node through InnerLoadXmlNode. On any failure the global dictionary is
        /// dropped, so later reads rebuild it from defaults.
        /// </summary>
        internal void LoadLocalStorage()
        {
            try
            {
                _owner.PersistentManager.LoadPermissions(this.InnerLoadXmlNode);
            }
            catch (Exception e)
            {
                UserGlobalPermission = null;
                LogHelper.LogException(e);
            }
        }

        /// <summary>
        /// Runs under lock(this) in a fixed order: version, then global values, then per-contact
        /// entries, then a recompute of all contacts when global values were present. A null node
        /// does nothing.
        /// </summary>
        internal void InnerLoadXmlNode(XmlNode node)
        {
            if (node == null)
                return;

            lock (this)
            {
                // 读取版本号
                XmlAttribute attr = node.Attributes["version"];
                // The version is replaced only when the attribute exists; otherwise the previous
                // version is kept.
                if (attr != null)
                {
                    this.PermissionVersion = attr.Value;
                }

                string values = XmlHelper.ReadXmlAttributeString(node, "values");
                UserGlobalPermission.UpdateValues(values, this);

                XmlNodeList permNodes = node.SelectNodes("permission");
                if (permNodes != null && permNodes.Count > 0)
                {
                    foreach (XmlNode permissionNode in permNodes)
                    {
                        string permissionUri = XmlHelper.ReadXmlAttributeString(permissionNode, "uri");
                        // Entries with an empty URI, or whose URI is not in the contact list, are
                        // skipped.
                        if (permissionUri.Length == 0)
                            continue;

                        Contact c = this._owner.ContactList.Contacts[permissionUri];
                        if (c == null)
                            continue;

                        string pointValues = XmlHelper.ReadXmlAttributeString(permissionNode, "values");

                        // An empty values attribute clears that contact's customized permissions
                        // instead of updating them.
                        if (String.IsNullOrEmpty(pointValues))
                            c.ClearCustimizedPermissions();
                        else
                            c.SetUpdatePermissionValues(pointValues, this);
                    }
                }

                // Contacts' final values for global points depend on the global values. Example: a
                // new global "values" string triggers a recompute of every customized contact,
                // while a contact-only update does not.
                if (!String.IsNullOrEmpty(values))
                    UpdateAllContactPermissions();

            } //endlock
        }

        /// <summary>
        /// Writes the same layout that InnerLoadXmlNode reads: version and values attributes on the
        /// node plus one permission child per customized contact. This lets the cached copy
        /// round-trip.
        /// </summary>
        private void InnerSaveXmlNode(XmlNode node)
        {
            // XmlNode.RemoveAll also drops the node's attributes, so the old version and values do
            // not survive a rewrite.
            if (node.HasChildNodes)
                node.RemoveAll();

            XmlNode n = node;
            if (!String.IsNullOrEmpty(this.PermissionVersion))
            {
                XmlHelper.SetNodeAttribute(n, "version", this.PermissionVersion);
            }

            string tmpStr;
            if (this.UserGlobalPermission != null)
            {
                tmpStr = this.UserGlobalPermission.ToString();
                XmlHelper.SetNodeAttribute(n, "values", tmpStr);
            }

            // Contacts whose serialized permissions are empty get no permission child.
            lock (this._owner.ContactList.Contacts.SyncRoot)
            {
                foreach (Contact c in this._owner.ContactList.Contacts)
                {
                    if (!c.HasCustimizedPermissions)
                        continue;

                    tmpStr = c.Permissions.ToString();
                    if (String.IsNullOrEmpty(tmpStr))
                        continue;

                    XmlNode nodePermission = XmlHelper.AppendChildElement(n, "permission");
                    XmlHelper.SetNodeAttribute(nodePermission, "uri", c.Uri.Raw);
                    XmlHelper.SetNodeAttribute(nodePermission, "values", tmpStr);
                } //endforeach
            } //endlock
        }

        /// <summary>
        /// Loads the cached copy before fetching from the server.
        /// </summary>
        internal void AsyncInitialize(AsyncBizOperation op)
        {
            AsyncInitialize(op, true);
        }

        /// <summary>
        /// Resetting the flag first means AsyncRetry treats the fetch as incomplete until this new
        /// chain succeeds.
        /// </summary>
        internal void AsyncInitialize(AsyncBizOperation op, bool loadLocalStorage)
        {
            _hasGotPermission = false;
            if (loadLocalStorage)
            {
                LoadLocalStorage();
            }
            AsyncGetGlobalAndContactPermissions(op);
        }

        /// <summary>
        /// Chains two requests: global success starts the all-contact fetch, whose success sets
        /// _hasGotPermission and signals op. A failure in either step stops the chain, leaves the
        /// flag false and never signals op.
        /// </summary>
        private void AsyncGetGlobalAndContactPermissions(AsyncBizOperation op)
        {
            AsyncBizOperation innerOp = new AsyncBizOperation();
            innerOp.Successed += delegate(object sender, EventArgs e)
                {
                    try
                    {
                        AsyncBizOperation op2 = new AsyncBizOperation();
                        op2.Successed += (param0, param1) =>
                        {
                            try
                            {
                                // The flag is set before op is signalled, so it stays true even if
                                // op's handlers throw; the empty catch swallows that.
                                _hasGotPermission = true;
                                if (op != null) op.FireSuccessedInUiThread(EventArgs.Empty);
                            }
                            catch
                            {
                            }
                        };
                        AsyncGetAllContactPermission("all", op2);
                    }
                    catch (Exception ex)
                    {
                        ClientLogger.WriteException(ex);
                    }
                };
            AsyncGetUserGlobalPermission("all", innerOp);
        }

        /// <summary>
        /// Reports completion through result.IsCompleted. When the chain has not finished, it
        /// restarts it with a fresh operation that has no listeners.
        /// </summary>
        internal void AsyncRetry(RetryResult result)
        {
            result.IsCompleted = _hasGotPermission;
            if (_hasGotPermission)
            {
                return;
            }
            AsyncGetGlobalAndContactPermissions(new AsyncBizOperation());
        }


        /// <summary>
        /// Contact permission values are not touched; the global dictionary is rebuilt from
        /// defaults on the next read.
        /// </summary>
        internal void Clear()
        {
            this.PermissionVersion = String.Empty;
            this._globalPermission = null;
        }

        #region ICommittable 成员

        /// <summary>
        /// Only global permissions are committed, and the result is true whether or not a request
        /// was sent.
        /// </summary>
        public bool CommitChanges(AsyncBizOperation op)
        {
            AsyncSetUserGlobalPermission(op);
            return true;
        }

        #endregion
    }
}
