/*
 * Keeps the signed-in user's personal groups in step with a server over SIP: it fetches the group
 * list, group attributes, the user's own per-group settings and member lists, caches them as XML
 * through the owner's persistent manager, and turns incoming notifies into list changes and
 * UI-thread events. Logon drives the start: an online logon reads the cache, then requests the
 * group list, and every outcome of that request ends in DoAfterGetGroupList, which opens
 * conversations, fetches details, subscribes, starts the keep-alive timer and publishes presence a
 * minute later. Most request builders put their AsyncBizOperation on the SipRequest context and
 * the target group or member in ContextForBiz, and the matching finalResponseReceived handler
 * reads both back. Subscriptions share one call id and a rising sequence number kept in fields, so
 * they must go out in creation order. Logout stops the keep-alive, unsubscribes every group and
 * only then clears and disposes the list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using Imps.Client.Utils;
using System.Xml;
using Imps.Client.Base;
using Imps.Utils;
using System.Drawing;
using System.Threading;
using Imps.Common;
using Imps.Base.Sipc;
using System.Windows.Forms;
using System.ComponentModel;
using Imps.Client.Resource;

namespace Imps.Client.Core{
    public class PersonalGroupManager : UserItemBase
    {

        #region fields
        /// <summary>
        /// Category tree created afresh by InitGroupCategorys and filled by
        /// LoadCategorysFromXmlNode; it stays null until the first logon reaches
        /// InitGroupCategorys.
        /// </summary>
        private PersonalGroupCategory _groupCategory;
        /// <summary>
        /// Set by LoadGroupsFromLocal and reset to null by Clear; while it is set, a save can carry
        /// over the cached member list of a group whose members were not loaded.
        /// </summary>
        private XmlNode _groupMembersNode;
        /// <summary>
        /// Call id shared by all SUB requests of a session, taken from the SIP connection in
        /// owner_StatusChanged on an online logon; it is 0 until then.
        /// </summary>
        private long _subscribeCallId = 0;
        /// <summary>
        /// Sequence number for the next SUB request, post-incremented by AsyncSubscribeGroup and
        /// AsyncUnsubscribeGroup; it starts at 1 and Clear does not reset it.
        /// </summary>
        private int _subscribeCesq = 1;
        /// <summary>
        /// Uris of groups dissolved by this client through AsyncDeletePersonalGroup; entries are
        /// added and checked but not removed while the manager lives.
        /// </summary>
        private List<string> _deletedGroups = new List<string>();
        /// <summary>
        /// Target group for the LoadMemberListFromLocal callback, set by GetGroupMemberList just
        /// before the cache read and left set afterwards.
        /// </summary>
        private PersonalGroup _loadGroup;
        #endregion

        #region private

       
        /// <summary>
        /// The three handlers hooked here are where automatic loading, notify handling and presence
        /// pushes begin.
        /// </summary>
        public PersonalGroupManager(User owner) : base(owner)
        {
            owner.SipNotifyReceived += owner_SipNotifyReceived;
            owner.StatusChanged += owner_StatusChanged;
            owner.Presence.PropertiesChanged += Presence_PropertiesChanged;
        }
        #endregion

        #region properites
        /// <summary>
        /// The object behind this property is replaced on each InitGroupCategorys call, so a
        /// reference held from an earlier call does not see later loads.
        /// </summary>
        public PersonalGroupCategory GroupCategory
        {
            get
            {
                return _groupCategory;
            }

        }
        #endregion

        #region internal

        /// <summary>
        /// The list lock is held while each conversation is started, so groups cannot be added or
        /// removed mid-loop from another thread that also takes SyncRoot.
        /// </summary>
        internal void AsyncStartAllGroupConversation()
        {
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup p in Owner.PersonalGroups)
                {
                    this.AsyncStartGroupConversation(p);
                }
            }
        }

        /// <summary>
        /// 进入聊天的时候，打开conversation
        /// </summary>
        /// <param name="group"></param>
        public void AsyncStartGroupConversation(PersonalGroup group)
        {
            // Rejected or pending groups get no conversation. A conversation that already has a
            // dialog is reused.
            if (group.UserInfo.IsRejctOrWaitingApprove)
            {
                return;
            }
            if (group.GroupConversation != null && group.GroupConversation.CurrentDialog != null)
            {
                return;
            }
            // The new conversation gets one PersonalGroupDialog for this group; the group's
            // GroupConversation is assigned last, after the invite has been started.
            Conversation conversation = new Conversation(Owner);
            Dialog dialog = new PersonalGroupDialog(conversation, group);
            conversation.Dialogs.Add(dialog);
            dialog.ContentType = MessageContentType.HtmlFragment;
            // The dialog needs its content type set before the invite is sent.
            dialog.AsyncSendInvite();
            group.GroupConversation = conversation;
        }

        /// <summary>
        /// 退出群的时候关闭conversation，关闭channel
        /// </summary>
        /// <param name="group"></param>
        internal void CloseGroupConversation(PersonalGroup group)
        {
            // Close is called only when a conversation exists, but the field is set to null either
            // way, so a later AsyncStartGroupConversation builds a new one.
            if (group.GroupConversation != null)
            {
                group.GroupConversation.Close();
            }

            group.GroupConversation = null;
        }


        /// <summary>
        /// Called from DoAfterGetGroupList once conversations and subscriptions are under way;
        /// UnRegisterKeepAlive undoes it at logout.
        /// </summary>
        internal void RegisterKeepAlive()
        {
            if (!GlobalTimer.IsHandlerRegistered(AsyncSendKeepAlive))
            {
                // The keep-alive handler runs every 6 * 1000 = 6000 timer units. The registration
                // check prevents a second registration.
                GlobalTimer.Register(AsyncSendKeepAlive, 6 * 1000);
            }
        }


        /// <summary>
        /// The registration check makes this harmless to call when nothing is registered, as on a
        /// logout with no groups.
        /// </summary>
        internal void UnRegisterKeepAlive()
        {
            if (GlobalTimer.IsHandlerRegistered(AsyncSendKeepAlive))
            {
                GlobalTimer.Unregister(AsyncSendKeepAlive);
            }
        }

        /// <summary>
        /// Timer callback that holds the list lock for the whole pass, so other list users that
        /// take SyncRoot wait until every keep-alive has been started.
        /// </summary>
        private void AsyncSendKeepAlive(object sender, EventArgs e)
        {
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {
                    // Only groups with an open conversation and at least one dialog are kept
                    // alive, and only through the first dialog.
                    if (group.GroupConversation != null && group.GroupConversation.Dialogs.Count > 0)
                    {
                        group.GroupConversation.Dialogs[0].AsyncKeepAlive();
                    }
                }
            }
        }


        /// <summary>
        /// Expects node's first child to be the category list: its children are top-level
        /// categories and their children are subcategories. InitGroupCategorys passes the cached
        /// node and GetGroupCatagorysInThread a downloaded document's root, which SaveCatagorys
        /// stores without the root so both have the same shape.
        /// </summary>
        private void LoadCategorysFromXmlNode(XmlNode node)
        {
            // Categories are cleared first, so a missing or empty file leaves an empty tree.
            GroupCategory.Categorys.Clear();
            // ChildNodes[0] gives null when node has no children, which the next check turns into
            // an empty tree.
            XmlNode groupNodeCategorys = node.ChildNodes[0];
            if (groupNodeCategorys == null)
                return;

            // The version is updated only when the attribute exists; InitGroupCategorys compares
            // it with the configured version to decide whether to download.
            if (groupNodeCategorys.Attributes["version"] != null)
                GroupCategory.Version = groupNodeCategorys.Attributes["version"].Value;
            foreach (XmlNode xmlNode in groupNodeCategorys.ChildNodes)
            {
                // Each category element must have id as its first attribute and name as its
                // second. Child elements become subcategories of their parent.
                var fisrtclass = new PersonalGroupCategory.Category() { Id = xmlNode.Attributes[0].Value, Name = xmlNode.Attributes[1].Value };
                // Only two levels are read: elements below a subcategory are ignored, and each
                // subcategory keeps a Parent link to its top-level Category.
                var soncla = new List<PersonalGroupCategory.Category>();
                foreach (XmlNode node1 in xmlNode.ChildNodes)
                {
                    var pgcategory = new PersonalGroupCategory.Category();
                    pgcategory.Id = node1.Attributes[0].Value;
                    pgcategory.Name = node1.Attributes[1].Value;
                    pgcategory.Parent = fisrtclass;
                    soncla.Add(pgcategory);
                }
                GroupCategory.Categorys.Add(fisrtclass, soncla);
            }
        }

        //加载群信息
        private void LoadGroupsFromLocal(XmlNode node)
        {
            // Child 0 must be group-list and child 1 groups-attributes, matching the write order
            // in SavePersonalGroupsToLocal.
            XmlNode groupsNode = node.ChildNodes[0];
            XmlNode xmlNode = node.ChildNodes[1];
            // The group-list element must carry a version; it becomes the list version that
            // AsyncGetGroupList sends next, since owner_StatusChanged loads the cache before that
            // request.
            Owner.PersonalGroups.Version = groupsNode.Attributes["version"].Value;
            foreach (XmlNode node1 in groupsNode.ChildNodes)
            {
                string uri = node1.Attributes["uri"].Value;
                // The attributes entry is found by uri with XPath; a group without one passes null
                // on, which LoadGroupInfoFromXmlNode ignores.
                XmlNode attibute = xmlNode.SelectSingleNode(string.Format("group[@uri='{0}']", uri));
                PersonalGroup group;
                // A group already in the list is reused, so loading the cache when groups are
                // present adds no second object for the same uri.
                if (Owner.PersonalGroups[uri] == null)
                {
                    group = new PersonalGroup(Owner, uri);
                    Owner.PersonalGroups.Add(group);
                }
                else
                {
                    group = Owner.PersonalGroups[uri];
                }
                // Identity is cached as the enum's integer value and cast back here.
                group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>((UserIdentity)Convert.ToInt32(node1.Attributes["identity"].Value));
                // The local flag stops the attribute version check from saving again and stops the
                // cached crc from starting a download while the cache is being read.
                LoadGroupInfoFromXmlNode(group, attibute, true);
            }
            // The member lists stay as raw XML until a group's members are first needed.
            // SavePersonalGroupsToLocal also reuses this node for groups that were never loaded.
            _groupMembersNode = node.SelectSingleNode("groups-memberlists");

        }

        //加载群联系人信息
        void LoadMemberListFromLocal(XmlNode node)
        {
            // Nothing is read unless GetGroupMemberList has chosen the target group.
            if (_loadGroup == null)
                return;
            // Only the cached entry for _loadGroup is read; its version attributes are optional
            // and, when present, replace the group's member-list versions before members are
            // added.
            XmlNode memberNodeList = node.SelectSingleNode(string.Format("groups-memberlists/group[@uri='{0}']", _loadGroup.Uri.Raw));
            if (memberNodeList != null)
            {
                if (memberNodeList.Attributes["member-list-major-version"] != null)
                    _loadGroup.Members.MainVersion = memberNodeList.Attributes["member-list-major-version"].Value;
                if (memberNodeList.Attributes["member-list-minor-version"] != null)
                    _loadGroup.Members.SecondVersion = memberNodeList.Attributes["member-list-minor-version"].Value;
                // Members are appended to what the group holds; GetGroupMemberList calls this only
                // while the group's load status is still None.
                foreach (XmlNode node1 in memberNodeList.ChildNodes)
                {
                    PersonalGroupMember member = new PersonalGroupMember(Owner, node1.Attributes["uri"].Value, _loadGroup);
                    LoadMemberInfoFromXmlNode(node1, member);
                    _loadGroup.Members.Add(member);
                }
            }
        }
        /// <summary>
        /// Entry point for saving: the persistent manager calls back into the private overload with
        /// the node to fill, and many change handlers in this class end with this call.
        /// </summary>
        internal void SavePersonalGroupsToLocal()
        {

            Owner.PersistentManager.SavePersonalGroups(SavePersonalGroupsToLocal);
        }
        /// <summary>
        /// Rebuilds the whole cache content from memory on each save rather than editing it,
        /// writing all three sections into one string that replaces the node's inner XML.
        /// </summary>
        private void SavePersonalGroupsToLocal(XmlNode node)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.None;
            writer.WriteStartElement("group-list");
            writer.WriteAttributeString("version", Owner.PersonalGroups.Version);
            // Each group contributes only uri and identity here, the two attributes
            // LoadGroupsFromLocal reads back from group-list.
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {
                    writer.WriteStartElement("group");
                    writer.WriteAttributeString("uri", group.Uri.Raw);
                    writer.WriteAttributeString("identity", ((int)group.UserInfo.GroupUserIdentity.Value).ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteStartElement("groups-attributes");
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {
                    writer.WriteStartElement("group");
                    // Attribute names match those LoadGroupInfoFromXmlNode reads, so cached data
                    // goes back through the same parser as server replies.
                    writer.WriteAttributeString("status-code", group.GroupInfo.StatusCode);
                    writer.WriteAttributeString("attributes-version", group.AttributeVersion);
                    writer.WriteAttributeString("uri", group.Uri.Raw);
                    writer.WriteAttributeString("name", (string)group.GroupInfo.Name);
                    writer.WriteAttributeString("category", (string)group.GroupInfo.Category);
                    writer.WriteAttributeString("introduce", (string)group.GroupInfo.Introduce);
                    writer.WriteAttributeString("bulletin", (string)group.GroupInfo.Bulletin);
                    writer.WriteAttributeString("portrait-crc", group.GroupInfo.PortraitCrc);
                    // The cache stores searchable as 1 or 0, while requests to the server send 1
                    // or 2; the loader counts only "1" as true, so both forms read back the same
                    // way.
                    writer.WriteAttributeString("searchable", (bool)group.GroupInfo.EnableSearched ? "1" : "0");
                    writer.WriteAttributeString("join-approved-type", ((int)group.GroupInfo.ValidateType.Value).ToString());
                    // This is the number of loaded members, so a group whose members were not
                    // loaded this session is cached with 0.
                    writer.WriteAttributeString("current-member-count", group.Members.Count.ToString());
                    writer.WriteAttributeString("limit-member-count", group.GroupInfo.LimitMemberCount.ToString());
                    // Dates are written as yyyy-MM-dd and read back with DateTime.Parse, so the
                    // time of day is not kept in the cache.
                    if (group.GroupInfo.CreateDate != null)
                    {
                        writer.WriteAttributeString("create-time", group.GroupInfo.CreateDate.Value.ToString("yyyy-MM-dd"));
                    }

                    writer.WriteAttributeString("set-group-portrait-hds", (string)group.GroupInfo.SetGroupPortraitHds);
                    writer.WriteAttributeString("get-group-portrait-hds", (string)group.GroupInfo.GetGroupPortraitHds);
                    writer.WriteAttributeString("group-activity", group.GroupInfo.GroupActivity);
                    if (group.GroupInfo.DestroyTime != null)
                    {
                        writer.WriteAttributeString("destroy-time", group.GroupInfo.DestroyTime.Value.ToString("yyyy-MM-dd"));
                    }

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteStartElement("groups-memberlists");
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {
                    // A group whose members were never loaded this session keeps its earlier
                    // member list. The old node from the last local load is copied through, so
                    // saving does not erase it.
                    if (group.Members.Count == 0)
                    {
                        if (_groupMembersNode != null)
                        {
                            XmlNode gmNode = _groupMembersNode.SelectSingleNode(string.Format("group[@uri='{0}']", group.Uri.Raw));
                            if (gmNode != null)
                            {
                                using (XmlNodeReader r = new XmlNodeReader(gmNode))
                                {
                                    writer.WriteNode(r, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        writer.WriteStartElement("group");
                        writer.WriteAttributeString("uri", group.Uri.Raw);
                        writer.WriteAttributeString("status-code", group.GroupInfo.StatusCode);
                        writer.WriteAttributeString("member-list-major-version", group.Members.MainVersion);
                        writer.WriteAttributeString("member-list-minor-version", group.Members.SecondVersion);
                        // Members are written under the group's SyncObject, the lock
                        // GetGroupMemberList also takes while it starts a load.
                        lock (group.Members.SyncObject)
                        {
                            foreach (PersonalGroupMember member in group.Members)
                            {
                                writer.WriteStartElement("member");
                                writer.WriteAttributeString("uri", member.Uri.Raw);
                                writer.WriteAttributeString("nickname", member.GroupMemeberInfo.GroupInnerNickName);
                                writer.WriteAttributeString("iicnickname", member.GroupMemeberInfo.IicNickName);
                                // The block flag exists only on the client, so this attribute is
                                // how it is kept across sessions; LoadMemberInfoFromXmlNode reads
                                // it back.
                                writer.WriteAttributeString("isblocked", member.GroupMemeberInfo.IsBlocked.Value ? "1" : "0");
                                writer.WriteAttributeString("identity", ((int)member.GroupMemeberInfo.GroupUserIdentity.Value).ToString());
                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();

            // The three sections group-list, groups-attributes and groups-memberlists are written
            // in this order. LoadGroupsFromLocal reads the first two by child position, so the
            // order must be kept.
            node.InnerXml = stringWriter.ToString();
        }

        

        /// <summary>
        /// Runs LoadGroupPortraitFromLocal for each group under the list lock; groups with no
        /// cached image or a stale crc queue a download.
        /// </summary>
        private void LoadGroupsPortraitFromLocal()
        {
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {
                    LoadGroupPortraitFromLocal(group);
                }
            }
        }
        /// <summary>
        /// Any exception while reading the cached image is logged, and the group keeps the portrait
        /// it had.
        /// </summary>
        private void LoadGroupPortraitFromLocal(PersonalGroup group)
        {

            try
            {
                int crc;
                // LoadPortrait also returns the crc value stored with the image through the out
                // parameter.
                Image img = Owner.PersistentManager.LoadPortrait(group.Uri, out crc);
                if (img != null)
                {
                    group.GroupInfo.Portrait = new ProposedData<Image>(img);
                    // The stored crc is the hash code of the crc string at save time. A mismatch
                    // with the current crc, or no cached image at all, starts a fresh download.
                    if (!string.IsNullOrEmpty(group.GroupInfo.PortraitCrc) && (crc != group.GroupInfo.PortraitCrc.GetHashCode()))
                    {
                        this.AsyncDownLoadGroupPortrait(group);
                    }
                }
                else
                {
                    this.AsyncDownLoadGroupPortrait(group);
                }
            }
            catch (Exception err)
            {
                ClientLogger.WriteException(err);
            }


        }

        /// <summary>
        /// Stores the category XML through the persistent manager: the root element's inner XML is
        /// copied into the supplied node, dropping the root itself. If the text does not parse, the
        /// error is logged and this callback leaves the node unchanged.
        /// </summary>
        internal void SaveCatagorys(string xml)

        {
            Owner.PersistentManager.SavePersonalGroupCategorys(delegate(XmlNode node)
              {
                  try
                  {
                      XmlDocument cateCategory = new XmlDocument();
                      cateCategory.LoadXml(xml);
                      node.InnerXml = cateCategory.DocumentElement.InnerXml;
                  }
                  catch (Exception err)
                  {
                      ClientLogger.WriteException(err);
                  }

              });
        }

        /// <summary>
        /// Group part of logout; control is handed back through User.TryCallReceiveMessageOnOp from
        /// the finally block, so it happens even after an exception or when there is no group list.
        /// </summary>
        internal void AsyncDoLogout(AsyncBizOperation op)
        {
            try
            {
                ClientLogger.WriteGeneral("注销,群组进行清理操作...");
                if (Owner.PersonalGroups == null)
                    return;
                // The keep-alive stops before the unsubscribe is sent, and the group list is
                // cleared after it. The unsubscribe body is built from the list, so Clear must not
                // come first.
                UnRegisterKeepAlive();
                this.AsyncUnsubscribeAllGroup();
                Clear();
                ClientLogger.WriteGeneral("注销,群组清理操作完成...");
            }
            catch (Exception err)
            {
                ClientLogger.WriteException("注销时,群清理失败", err);
            }
            finally
            {
                // A short pause lets the unsubscribe leave before the logout operation continues.
                Thread.Sleep(300);
                User.TryCallReceiveMessageOnOp(op);
            }
        }

        /// <summary>
        /// Resets all group state; failures are logged and not rethrown, so logout can continue.
        /// </summary>
        internal void Clear()
        {
            try
            {
                if (Owner.PersonalGroups == null)
                    return;
                // Resetting to None lets the next logon load groups again. owner_StatusChanged
                // loads only from None.
                Owner.PersonalGroups.GroupLoadStatus = PersonalGroupLoadStatus.None;
                // An empty version makes the next group-list request leave the version attribute
                // out.
                Owner.PersonalGroups.Version = string.Empty;
                // With this node gone, a save after Clear cannot carry over member lists of groups
                // that were not loaded.
                _groupMembersNode = null;
                lock (Owner.PersonalGroups.SyncRoot)
                {
                    foreach (PersonalGroup group in Owner.PersonalGroups)
                    {
                        // Each group is disposed under the lock before the list is cleared.
                        group.Dispose();
                    }
                }
                // Clear runs after the loop and outside the lock, once every group has been
                // disposed.
                Owner.PersonalGroups.Clear();
            }
            catch (Exception err)
            {
                ClientLogger.WriteException(err);
            }
        }

        #endregion


        /// <summary>
        /// Starts loading only when the list status is None; AsyncGetGroupList sets Loading at
        /// once, so a repeated Logon notification before the reply does not start a second load.
        /// </summary>
        private void owner_StatusChanged(object sender, UserSatusChangedEventArgs e)
        {
            //如果登录成功，重新获取群信息

            if (e.NewStatus == UserAccountStatus.Logon && Owner.PersonalGroups.GroupLoadStatus == PersonalGroupLoadStatus.None)
            {
                // A fresh call id is taken on every online logon, before any subscription is sent,
                // so all group SUB requests of this session share it.
                _subscribeCallId = Owner.SipConnection.NextCallId();
                // The cache is read before the request so the version it restores is the one the
                // request carries, and cached groups exist before the reply arrives.
                Owner.PersistentManager.LoadPersonalGroups(LoadGroupsFromLocal);
                this.AsyncGetGroupList(new AsyncBizOperation());
                InitGroupCategorys();
            }
            //离线登录的话
            if (e.NewStatus == UserAccountStatus.OfflineLogon && Owner.PersonalGroups.GroupLoadStatus == PersonalGroupLoadStatus.None)
            {
                // Offline logon reads the same cache but sends nothing, so no conversation,
                // subscription, keep-alive or presence is started.
                Owner.PersistentManager.LoadPersonalGroups(LoadGroupsFromLocal);
                // Offline logon uses the cache only and marks the list Loaded at once.
                Owner.PersonalGroups.GroupLoadStatus = PersonalGroupLoadStatus.Loaded;
                if (Owner.PersonalGroups.Count > 0)
                    LoadGroupsPortraitFromLocal();
                InitGroupCategorys();
            }
        }

        /// <summary>
        /// Replaces the category object, fills it from the local file and, when online with a
        /// different version, fetches the server copy; any exception is logged.
        /// </summary>
        private void InitGroupCategorys()
        {
            try
            {
                _groupCategory = new PersonalGroupCategory();
                Owner.PersistentManager.LoadPersonalGroupCategorys(LoadCategorysFromXmlNode);
                // Categories always come from the local file first. The server copy is fetched
                // only online, and only when its version differs from the configured one.
                if (Owner.Status != UserAccountStatus.Logon)
                    return;
                // Both versions are compared as strings; equal strings mean the cached categories
                // are current and no download is made.
                if (GroupCategory.Version == Owner.Configuration.SystemSetting.GroupMsgSetting.GroupCategoryVersion.ToString())
                    return;
                string url = Owner.Configuration.SystemSetting.ServerUriSetting.GroupCategory;
                if (string.IsNullOrEmpty(url))
                    return;
                // The download runs on a pool thread so the status-change handler does not wait on
                // HTTP.
                ThreadPool.QueueUserWorkItem(GetGroupCatagorysInThread, url);

            }
            catch (Exception err)
            {
                ClientLogger.WriteException(err);
            }
        }

        /// <summary>
        /// Downloads the category document, caches it and reloads the tree from it. A download
        /// failure or text that does not parse is logged, and the tree loaded from the local file
        /// stays, since parsing happens before LoadCategorysFromXmlNode clears it.
        /// </summary>
        private void GetGroupCatagorysInThread(object context)
        {
            string url = context as string;
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                var myHttpWebRequest = ConnectionFactory.CreateHttpWebRequest(url, Owner, false, true);

                using (HttpWebResponse myHttpWebResponse = myHttpWebRequest.GetResponse() as HttpWebResponse)
                {

                    // A non-OK status is logged and returns before anything is cached or parsed.
                    if (myHttpWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        LogHelper.LogFatalError(string.Format("{0} StatusCode:{1}", url, myHttpWebResponse.StatusCode));
                        return;
                    }
                    using (StreamReader sr = new StreamReader(myHttpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        string str = sr.ReadToEnd();
                        // The raw response is cached before parsing, so a body that does not parse
                        // is still stored.
                        SaveCatagorys(str);
                        XmlDocument cateCategory = new XmlDocument();
                        cateCategory.LoadXml(str);
                        LoadCategorysFromXmlNode(cateCategory.DocumentElement);
                    }
                }
            }
            catch (Exception err)
            {
                ClientLogger.WriteGeneral("获取群分类失败", err.ToString());
            }
        }

        /// <summary>
        /// Returns unless the account is fully online, so an offline logon never sends
        /// PGSetPresence from here.
        /// </summary>
        void Presence_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            if (Owner.Status != UserAccountStatus.Logon)
                return;
            // Only changes that include the value property can push presence to the groups.
            if (e.ContainsProperty("value"))
            {
                // Only changes into or out of Invisible are pushed to the groups. Other presence
                // changes leave group presence as it is.
                if (Owner.Presence.MainPresence == MainPresence.Invisible || Owner.Presence.LastPresence == MainPresence.Invisible)
                {
                    this.AsyncSetAllGroupPresence(new AsyncBizOperation());
                }
            }
        }





        //获取群列表之后
        private void DoAfterGetGroupList()
        {
            // With no groups there is nothing to open, subscribe or keep alive, so the timers are
            // never registered.
            if (Owner.PersonalGroups.Count == 0)
                return;
            // The order is: cached portraits, conversations, group info and personal info
            // requests, one combined subscription for all groups, then the keep-alive timer.
            LoadGroupsPortraitFromLocal();
            AsyncStartAllGroupConversation();
            AsyncGetAllGroupInfo(new AsyncBizOperation());
            AsyncGetAllPersonalInfo();
            // subPresense is false, so only identities are subscribed for now; full member
            // presence is subscribed per group once its member list loads.
            this.AsyncSubscribeAllGroup(new AsyncBizOperation(), false);
            RegisterKeepAlive();
            // The group presence is published 60 seconds later from a pool thread, so the
            // calling thread is not blocked.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                // The sleep holds a pool thread for 60000 ms; the null group then sends one
                // presence request for all groups in the list at that moment.
                Thread.Sleep(60000);
                this.AsyncSetPresence(null, new AsyncBizOperation());
            });
        }
        //获取群联系人列表之后
        private void DoAfterGetGroupMemberList(PersonalGroup group)
        {
            // A fresh operation is used, so no caller hears about this subscription's result.
            this.AsyncSubscribeGroup(group, new AsyncBizOperation(), true);
            ClientLogger.WriteGeneral("获得成员列表后,订阅群" + group.Uri.Sid);
        }

        /// <summary>
        /// Shared cleanup after a group leaves the list by exit, delete, dissolve notice or removal
        /// of this user; each caller removes the group from the list before calling it.
        /// </summary>
        private void DoAfterDeleteGroup(PersonalGroup group)
        {
            // Unsubscribe and closing the conversation come before the save.
            this.AsyncUnsubscribeGroup(group, new AsyncBizOperation());
            this.CloseGroupConversation(group);
            SavePersonalGroupsToLocal();
        }



        /// <summary>
        /// Applies one member element, from the cache, a member-list reply or a presence or
        /// permission notify, to a member. Attributes that are missing leave their fields as they
        /// were, and a parse error is logged with the fields already set kept.
        /// </summary>
        private void LoadMemberInfoFromXmlNode(XmlNode node, PersonalGroupMember member)
        {
            using (Suspender suspender = new Suspender(member.GroupMemeberInfo))
            {
                try
                {
                    // The display nickname is recomputed only when at least one nickname attribute
                    // is present.
                    if (node.Attributes["nickname"] != null || node.Attributes["iicnickname"] != null)
                    {
                        if (node.Attributes["nickname"] != null)
                        {
                            member.GroupMemeberInfo.GroupInnerNickName = node.Attributes["nickname"].Value;
                        }
                        if (node.Attributes["iicnickname"] != null)
                        {
                            member.GroupMemeberInfo.IicNickName = node.Attributes["iicnickname"].Value;
                        }
                        member.GroupMemeberInfo.ComputeGroupNickName();
                    }
                    if (node.Attributes["isblocked"] != null)
                    {
                        // Only the string "1" counts as blocked; any other value clears the flag.
                        member.GroupMemeberInfo.IsBlocked = new ProposedData<bool>(node.Attributes["isblocked"].Value == "1" ? true : false);
                    }
                    if (node.Attributes["identity"] != null)
                    {
                        // Identity arrives as an integer and is cast to UserIdentity without range
                        // checks.
                        member.GroupMemeberInfo.GroupUserIdentity = new ProposedData<UserIdentity>((UserIdentity)Convert.ToInt32(node.Attributes["identity"].Value));
                    }
                    // State and client type from the server are applied only to other members.
                    if (member.Uri.Raw != Owner.Uri.Raw)
                    {
                        if (node.Attributes["state"] != null)
                        {
                            // state is a number; Convert.ToInt32 throws on other text, which the
                            // catch logs, so client-type is then not applied.
                            member.Presence.RealValue = Convert.ToInt32(node.Attributes["state"].Value);
                        }
                        if (node.Attributes["client-type"] != null)
                        {
                            member.Presence.ClientType = node.Attributes["client-type"].Value;
                        }
                    }
                    else
                    {
                        // The user's own member entry is set locally as PC, and to 400 unless
                        // invisible. Server values for it are ignored.
                        if (Owner.Presence.MainPresence != Imps.Common.MainPresence.Invisible)
                            member.Presence.RealValue = 400;
                        member.Presence.ClientType = "PC";
                    }
                }
                catch (Exception err)
                {
                    ClientLogger.WriteException(err);
                }
            }
        }

        /// <summary>
        /// Server-data form: local is false, so a changed attributes version saves the cache and a
        /// changed portrait crc queues a download.
        /// </summary>
        private void LoadGroupInfoFromXmlNode(PersonalGroup group, XmlNode attribute)
        {
            LoadGroupInfoFromXmlNode(group, attribute, false);
        }
        /// <summary>
        /// Copies the attributes present on a group element into the group, from the cache, list
        /// replies, info replies and notifies, search results and update replies; a null element
        /// does nothing.
        /// </summary>
        private void LoadGroupInfoFromXmlNode(PersonalGroup group, XmlNode attribute, bool local)
        {

            if (attribute != null)
            {
                // The old version is taken before the block so the check after it sees changes
                // from either version attribute.
                string oldAttributeVersion = group.AttributeVersion;
                using (Suspender s = new Suspender(group.GroupInfo))
                {
                    if (attribute.Attributes["status-code"] != null)
                    {
                        group.GroupInfo.StatusCode = attribute.Attributes["status-code"].Value;
                    }
                    if (attribute.Attributes["attributes-version"] != null)
                    {
                        group.AttributeVersion = attribute.Attributes["attributes-version"].Value;
                    }
                    // Server replies use two spellings for the same field, and the later attribute
                    // wins when both are present. The same holds for enable-searched over
                    // searchable and valid-type over join-approved-type.
                    if (attribute.Attributes["group-attributes-version"] != null)
                    {
                        group.AttributeVersion = attribute.Attributes["group-attributes-version"].Value;
                    }
                    if (attribute.Attributes["name"] != null)
                    {
                        group.GroupInfo.Name = new ProposedData<string>(attribute.Attributes["name"].Value);
                    }
                    if (attribute.Attributes["category"] != null)
                    {
                        group.GroupInfo.Category = new ProposedData<string>(attribute.Attributes["category"].Value);
                    }
                    if (attribute.Attributes["introduce"] != null)
                    {
                        group.GroupInfo.Introduce = new ProposedData<string>(attribute.Attributes["introduce"].Value);
                    }
                    if (attribute.Attributes["bulletin"] != null)
                    {
                        group.GroupInfo.Bulletin = new ProposedData<string>(attribute.Attributes["bulletin"].Value);
                    }
                    if (attribute.Attributes["searchable"] != null)
                    {
                        group.GroupInfo.EnableSearched = new ProposedData<bool>(attribute.Attributes["searchable"].Value == "1" ? true : false);
                    }
                    if (attribute.Attributes["enable-searched"] != null)
                    {
                        group.GroupInfo.EnableSearched = new ProposedData<bool>(attribute.Attributes["enable-searched"].Value == "1" ? true : false);
                    }
                    if (attribute.Attributes["join-approved-type"] != null)
                    {
                        group.GroupInfo.ValidateType = new ProposedData<PersonalGroupValidateType>((PersonalGroupValidateType)Convert.ToInt32(attribute.Attributes["join-approved-type"].Value));
                    }
                    if (attribute.Attributes["valid-type"] != null)
                    {
                        group.GroupInfo.ValidateType = new ProposedData<PersonalGroupValidateType>((PersonalGroupValidateType)Convert.ToInt32(attribute.Attributes["valid-type"].Value));
                    }
                    if (attribute.Attributes["current-member-count"] != null)
                    {

                        // Convert.ToInt32 and DateTime.Parse throw on bad text; unlike
                        // destroy-time below, such an exception leaves the method, so the save and
                        // event after the block are not reached.
                        group.GroupInfo.MembersCount = new ProposedData<int>(Convert.ToInt32(attribute.Attributes["current-member-count"].Value));
                    }
                    if (attribute.Attributes["limit-member-count"] != null)
                    {
                        group.GroupInfo.LimitMemberCount = new ProposedData<int>(Convert.ToInt32(attribute.Attributes["limit-member-count"].Value));
                    }
                    if (attribute.Attributes["set-group-portrait-hds"] != null)
                    {
                        group.GroupInfo.SetGroupPortraitHds = new ProposedData<string>(attribute.Attributes["set-group-portrait-hds"].Value);
                    }
                    if (attribute.Attributes["get-group-portrait-hds"] != null)
                    {
                        group.GroupInfo.GetGroupPortraitHds = new ProposedData<string>(attribute.Attributes["get-group-portrait-hds"].Value);
                    }
                    if (attribute.Attributes["create-time"] != null)
                    {
                        group.GroupInfo.CreateDate = new ProposedData<DateTime>(DateTime.Parse(attribute.Attributes["create-time"].Value));
                    }
                    if (attribute.Attributes["group-activity"] != null)
                    {
                        // group-activity is stored as plain text rather than as ProposedData.
                        group.GroupInfo.GroupActivity = attribute.Attributes["group-activity"].Value;
                    }
                    // A destroy-time that cannot be parsed is ignored, so the previous value
                    // stays.
                    try
                    {
                        if (attribute.Attributes["destroy-time"] != null)
                        {
                            group.GroupInfo.DestroyTime = new ProposedData<DateTime?>(DateTime.Parse(attribute.Attributes["destroy-time"].Value));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (attribute.Attributes["portrait-crc"] != null)
                    {
                        string oldCrc = group.GroupInfo.PortraitCrc;
                        group.GroupInfo.PortraitCrc = attribute.Attributes["portrait-crc"].Value;
                        // A portrait download starts only for server data whose crc really
                        // changed. Local loads never start one.
                        if (!local && oldCrc != group.GroupInfo.PortraitCrc)
                        {
                            this.AsyncDownLoadGroupPortrait(group);
                        }
                    }
                }
                // The cache is saved only when server data changed the attribute version, so a
                // notify that repeats known data writes nothing.
                if (!local && oldAttributeVersion != group.AttributeVersion)
                    SavePersonalGroupsToLocal();
                // Setting values inside the Suspender batches change notifications. Modified tells
                // afterwards whether anything changed, so GroupInfoChanged fires at most once per
                // call.
                if (group.GroupInfo.Modified)
                    OnGroupInfoChanged(new PersonalGroupEventArgs(group));
            }
        }
        /// <summary>
        /// Reads the group-* attributes of an invite notify into a group object that is not in the
        /// list. AttributeVersion is not touched here, so the save after the block is not reached
        /// for invite data.
        /// </summary>
        private void LoadInviteGroupInfoFromXmlNode(PersonalGroup group, XmlNode attribute, bool local)
        {

            if (attribute != null)
            {
                string oldAttributeVersion = group.AttributeVersion;
                using (Suspender s = new Suspender(group.GroupInfo))
                {

                    if (attribute.Attributes["group-name"] != null)
                    {
                        group.GroupInfo.Name = new ProposedData<string>(attribute.Attributes["group-name"].Value);
                    }
                    if (attribute.Attributes["group-category"] != null)
                    {
                        group.GroupInfo.Category = new ProposedData<string>(attribute.Attributes["group-category"].Value);
                    }
                    if (attribute.Attributes["group-introduce"] != null)
                    {
                        group.GroupInfo.Introduce = new ProposedData<string>(attribute.Attributes["group-introduce"].Value);
                    }
                    if (attribute.Attributes["group-bulletin"] != null)
                    {
                        group.GroupInfo.Bulletin = new ProposedData<string>(attribute.Attributes["group-bulletin"].Value);
                    }
                    if (attribute.Attributes["group-valid-type"] != null)
                    {
                        group.GroupInfo.ValidateType = new ProposedData<PersonalGroupValidateType>((PersonalGroupValidateType)Convert.ToInt32(attribute.Attributes["group-valid-type"].Value));
                    }
                    if (attribute.Attributes["group-current-member-count"] != null)
                    {

                        group.GroupInfo.MembersCount = new ProposedData<int>(Convert.ToInt32(attribute.Attributes["group-current-member-count"].Value));
                    }
                    if (attribute.Attributes["group-limit-member-count"] != null)
                    {
                        group.GroupInfo.LimitMemberCount = new ProposedData<int>(Convert.ToInt32(attribute.Attributes["group-limit-member-count"].Value));
                    }
                    if (attribute.Attributes["group-get-portrait-hds"] != null)
                    {
                        group.GroupInfo.GetGroupPortraitHds = new ProposedData<string>(attribute.Attributes["group-get-portrait-hds"].Value);
                    }
                    // A download is started even when no portrait address is given.
                    // AsyncDownLoadGroupPortrait returns at once when GetGroupPortraitHds is
                    // empty.
                    this.AsyncDownLoadGroupPortrait(group);
                }

                if (!local && oldAttributeVersion != group.AttributeVersion)
                    SavePersonalGroupsToLocal();
                if (group.GroupInfo.Modified)
                    OnGroupInfoChanged(new PersonalGroupEventArgs(group));
            }
        }
        /// <summary>
        /// Reads the user's own settings for one group from a personal-property element inside the
        /// Suspender. sms-recv-policy is true only for "1", matching the 1 or 2 form
        /// AsyncUpdatePersonalInfo sends, and msg-recv-policy is parsed as an integer and cast to
        /// the policy enum.
        /// </summary>
        private void LoadPersonalInfoFromXmlNode(XmlNode node, PersonalGroup group)
        {
            using (Suspender s = new Suspender(group.UserInfo))
            {
                if (node.Attributes["group-nickname"].Value != null)
                {
                    group.UserInfo.GroupNickName = new ProposedData<string>(node.Attributes["group-nickname"].Value);
                }
                if (node.Attributes["sms-recv-policy"].Value != null)
                {
                    group.UserInfo.GroupReceiveSMSPolicy = new ProposedData<bool>("1".Equals(node.Attributes["sms-recv-policy"].Value));
                }
                if (node.Attributes["msg-recv-policy"].Value != null)
                {
                    group.UserInfo.GroupReceiveMessagePolicy = new ProposedData<PersonalGroupReceiveMessagePolicy>((PersonalGroupReceiveMessagePolicy)int.Parse(node.Attributes["msg-recv-policy"].Value));
                }
            }
        }

        /// <summary>
        /// Applies a PGGetGroupInfo reply or notify: each group element is matched to a list group
        /// by uri, unknown uris are skipped, and the status code is stored as text before the
        /// attributes are considered.
        /// </summary>
        private void LoadGroupsInfoFromXmlNode(XmlNode groupsNode)
        {
            foreach (XmlNode groupNode in groupsNode.ChildNodes)
            {
                if (groupNode.Attributes["uri"] != null)
                {
                    PersonalGroup group = Owner.PersonalGroups[groupNode.Attributes["uri"].Value];
                    if (group != null)
                    {
                        // Example: an element without status-code counts as 200 and its attributes
                        // are applied; one with status-code 403 stores "403" and its attributes
                        // are skipped.
                        int statusCode = 200;
                        if (groupNode.Attributes["status-code"] != null)
                        {
                            statusCode = int.Parse(groupNode.Attributes["status-code"].Value);
                        }
                        group.GroupInfo.StatusCode = statusCode.ToString();
                        if (statusCode != 200)
                        {
                            string statusMsg = string.Empty;
                            switch (statusCode)
                            {
                                // Groups reported as 404 are skipped. Other non-200 codes only
                                // record the status code and leave the attributes unchanged.
                                case 404:
                                    continue;
                            }

                        }
                        else
                        {
                            LoadGroupInfoFromXmlNode(group, groupNode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 解析订阅群返回的数据
        /// </summary>
        /// <param name="groupsNode"></param>
        private void LoadSubscribeFromXmlNode(XmlNode groupsNode)
        {
            // Enumerating the node walks its child nodes, as the ChildNodes loops elsewhere do.
            // Only status codes are read from subscription data here.
            foreach (XmlNode groupNode in groupsNode)
            {
                if (groupNode.Attributes["uri"] != null)
                {
                    PersonalGroup group = Owner.PersonalGroups[groupNode.Attributes["uri"].Value];
                    if (group != null)
                    {
                        int statusCode = 200;
                        if (groupNode.Attributes["status-code"] != null)
                        {
                            statusCode = int.Parse(groupNode.Attributes["status-code"].Value);
                        }
                        group.GroupInfo.StatusCode = statusCode.ToString();
                        // Failures are only logged. The group stays in the list.
                        if (statusCode != 200)
                        {
                            string statusMsg = string.Empty;
                            switch (statusCode)
                            {
                                case 403:
                                    statusMsg = "群被禁用";
                                    break;
                                case 404:
                                    statusMsg = "群不存在";
                                    break;
                                case 430:
                                    statusMsg = "该用户的订阅关系已存在";
                                    break;
                                default:
                                    statusMsg = "订阅群失败";
                                    break;
                            }
                            ClientLogger.WriteGeneral(string.Format("订阅{0}失败,{1}", group.GroupInfo.Name, statusMsg));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a PresenceChanged notify: each group element updates the group's attributes,
        /// then each child member element updates the matching loaded member; members not loaded
        /// yet are skipped.
        /// </summary>
        private void LoadGroupsPresenceChangedXmlNode(XmlNode node)
        {
            foreach (XmlNode groupNode in node.ChildNodes)
            {
                if (groupNode.Attributes["uri"] != null)
                {
                    PersonalGroup group = Owner.PersonalGroups[groupNode.Attributes["uri"].Value];
                    if (group != null)
                    {

                        LoadGroupInfoFromXmlNode(group, groupNode);
                        List<PersonalGroupMember> listmem = new List<PersonalGroupMember>();
                        foreach (XmlNode memberNode in groupNode.ChildNodes)
                        {
                            if (memberNode.Attributes["uri"] != null)
                            {
                                PersonalGroupMember member = group.Members[memberNode.Attributes["uri"].Value];
                                if (member != null)
                                {

                                    LoadMemberInfoFromXmlNode(memberNode, member);
                                    listmem.Add(member);
                                }
                            }
                        }
                        // One MembersInfoChanged event per group carries all members updated by
                        // this notify.
                        if (listmem.Count > 0)
                        {
                            OnMembersInfoChanged(new GroupMembersInfoChangedEventArgs(listmem));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Handles a PermissionChanged notify by updating listed members that are loaded, plus the
        /// user's own group identity when the user is listed.
        /// </summary>
        private void LoadMemberIdentifyChangedXmlNode(XmlNode node)
        {
            foreach (XmlNode groupNode in node.ChildNodes)
            {
                if (groupNode.Attributes["uri"] != null)
                {
                    PersonalGroup group = Owner.PersonalGroups[groupNode.Attributes["uri"].Value];
                    if (group != null)
                    {
                        List<PersonalGroupMember> listmem = new List<PersonalGroupMember>();
                        foreach (XmlNode memberNode in groupNode.ChildNodes)
                        {
                            if (memberNode.Attributes["uri"] != null)
                            {
                                // A role change for this user also updates the user's own group
                                // identity. MeIdentityChanged carries the identity from before the
                                // change.
                                if (memberNode.Attributes["uri"].Value == Owner.Uri.Raw)
                                {
                                    if (memberNode.Attributes["identity"] != null)
                                    {
                                        UserIdentity id = (UserIdentity)Convert.ToInt32(memberNode.Attributes["identity"].Value);
                                        // The event args take the old identity before the field is
                                        // replaced.
                                        GroupMemberIdentifyEventArgs e = new GroupMemberIdentifyEventArgs(group, (UserIdentity)group.UserInfo.GroupUserIdentity);
                                        // The identity field is replaced only when it differs, but
                                        // MeIdentityChanged is raised in both cases.
                                        if (group.UserInfo.GroupUserIdentity.Value != id)
                                        {
                                            group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(id);
                                        }
                                        OnMeIdentityChanged(e);
                                    }
                                }
                                // The user's own entry is also updated as an ordinary member when
                                // the loaded member list holds it.
                                PersonalGroupMember member = group.Members[memberNode.Attributes["uri"].Value];
                                if (member != null)
                                {
                                    LoadMemberInfoFromXmlNode(memberNode, member);
                                    listmem.Add(member);
                                }
                            }
                        }
                        if (listmem.Count > 0)
                        {
                            OnMembersInfoChanged(new GroupMembersInfoChangedEventArgs(listmem));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets other classes report one member's change; MembersInfoChanged takes a list, so the
        /// member is wrapped in one.
        /// </summary>
        internal void RaiseMemberInfoChanged(PersonalGroupMember member)
        {
            List<PersonalGroupMember> listmem = new List<PersonalGroupMember>();
            listmem.Add(member);
            Owner.PersonalGroupManager.OnMembersInfoChanged(new GroupMembersInfoChangedEventArgs(listmem));
        }


        /// <summary>
        /// Fills a node from PGCategorys.xml in the application's startup folder, copying the
        /// root's inner XML as SaveCatagorys does; XmlDocument.Load throws if the file is missing
        /// or malformed.
        /// </summary>
        internal void SaveCatagorysToXmlNode(XmlNode node)
        {
            XmlDocument cateCategory = new XmlDocument();
            cateCategory.Load(Path.Combine(Application.StartupPath, "PGCategorys.xml"));

            node.InnerXml = cateCategory.DocumentElement.InnerXml;
        }

        /// <summary>
        /// Same as SaveCatagorysToXmlNode, for PGroups.xml in the startup folder.
        /// </summary>
        internal void SavePersonalGroupsToXmlNode(XmlNode node)
        {
            XmlDocument cateCategory = new XmlDocument();
            string path = Path.Combine(Application.StartupPath, "PGroups.xml");
            cateCategory.Load(path);

            node.InnerXml = cateCategory.DocumentElement.InnerXml;
        }

        /// <summary>
        /// Shared timeout handler attached by the create, handle-invite and invite-friends
        /// requests; it reports a timeout error on the UI thread through the request's operation.
        /// </summary>
        private void req_WaitResponseTimeout(object sender, EventArgs e)
        {
            SipRequest req = sender as SipRequest;
            AsyncBizOperation op = req.Context as AsyncBizOperation;
            op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("连接超时，请稍后重试！"));
        }


        /// <summary>
        /// Searches for one group by numeric id; the reply goes to the same handler as keyword
        /// search, and the return value is always true because the outcome arrives through op.
        /// </summary>
        public bool AsyncSearchGroup(int groupId, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGSearchGroup"));
            // The search id is kept on the operation for the caller's use.
            op.ContextForBiz = groupId;
            req.Context = op;
            StringWriter sw = new StringWriter();

            // CreateXmlWriterForSipRequest hands groupId to the delegate as its context argument.
            XmlHelper.CreateXmlWriterForSipRequest(sw, groupId, delegate(XmlWriter writer, object context)
            {
                int id = (int)context;
                writer.WriteStartElement("group");
                writer.WriteAttributeString("sid", id.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("result-fields");
                writer.WriteAttributeString("attributes", "all");
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncSearchPersonalGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// Builds a PersonalGroupSearchResult from a search reply: paging numbers from the groups
        /// element and one temporary PersonalGroup per child. These groups go through the
        /// server-data loader, so one with a portrait crc can queue a download, and a
        /// GroupInfoChanged event can be raised for it.
        /// </summary>
        private void finalResponseReceived_AsyncSearchPersonalGroup(object sender, SipResponseReceivedEventArgs e)
        {
            List<PersonalGroup> groups = new List<PersonalGroup>();
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroupSearchResult result = new PersonalGroupSearchResult();
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = "搜索群失败！";
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                // The page-size and group-count attributes must be present. Each result group is a
                // temporary object and never joins the user's list.
                XmlNode groupNode = xmlDoc.DocumentElement.SelectSingleNode("groups");
                if (groupNode.Attributes["page-size"].Value != null)
                {
                    result.PageSize = int.Parse(groupNode.Attributes["page-size"].Value);
                }
                if (groupNode.Attributes["group-count"].Value != null)
                {
                    result.TotalCount = int.Parse(groupNode.Attributes["group-count"].Value);
                }

                foreach (XmlNode node in groupNode.ChildNodes)
                {
                    PersonalGroup tempGroup = new PersonalGroup(Owner, node.Attributes["uri"].Value);
                    LoadGroupInfoFromXmlNode(tempGroup, node);
                    groups.Add(tempGroup);
                }
                result.Result = groups;
                op.ContextForBiz = result;
                op.FireSuccessedInUiThread(EventArgs.Empty);
            }

        }


        /// <summary>
        /// Keyword and category search with paging; the delegate captures the criteria directly, so
        /// its context is null.
        /// </summary>
        public bool AsyncSearchGroup(string category, string keyword, int page, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGSearchGroup"));
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("condition");
                // Empty category or keyword values and a page of zero or less are left out of the
                // condition.
                if (category != string.Empty)
                {
                    writer.WriteAttributeString("category", category);
                }
                // Example: category "", keyword "abc" and page 2 give a condition element with
                // page-no="2" and keywords="abc" only.
                if (page > 0)
                {
                    writer.WriteAttributeString("page-no", page.ToString());
                }
                if (keyword != string.Empty)
                {
                    writer.WriteAttributeString("keywords", keyword);
                }
                writer.WriteEndElement();
                writer.WriteStartElement("result-fields");
                writer.WriteAttributeString("attributes", "all");
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncSearchPersonalGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }



        /// <summary>
        /// Sends a create request built from info and keeps info in ContextForBiz, where the reply
        /// handler attaches it to the new group.
        /// </summary>
        public bool AsyncCreatePersonalGroup(AsyncBizOperation op, PersonalGroupInfo info)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGCreateGroup"));
            op.ContextForBiz = info;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, info, delegate(XmlWriter writer, object context)
            {
                PersonalGroupInfo groupInfo = context as PersonalGroupInfo;
                writer.WriteStartElement("group");
                writer.WriteAttributeString("name", groupInfo.Name);
                writer.WriteAttributeString("category", groupInfo.Category);
                writer.WriteAttributeString("tags", groupInfo.Tags);
                writer.WriteAttributeString("introduce", groupInfo.Introduce);
                writer.WriteAttributeString("bulletin", groupInfo.Bulletin);
                writer.WriteAttributeString("join-approved-type", ((int)groupInfo.ValidateType.Value).ToString());
                // enable-searched is sent as "1" or "2", not "0".
                writer.WriteAttributeString("enable-searched", groupInfo.EnableSearched == true ? "1" : "2");
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            // A timeout on this request is reported to the caller as an error.
            req.WaitResponseTimeout += req_WaitResponseTimeout;
            req.FinalResponseReceived += finalResponseReceived_AsyncCreatePersonalGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }

        private void finalResponseReceived_AsyncCreatePersonalGroup(object sender, SipResponseReceivedEventArgs e)
        {

            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroupInfo info = op.ContextForBiz as PersonalGroupInfo;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                // The reply status picks the message; 409 reports that the user has reached the
                // limit on groups held as super manager, and unlisted codes get the general
                // failure text.
                switch (statusCode)
                {
                    case 400:
                        errorMsg = "创建群失败，请确认您的输入内容中是否有敏感词或非法字符！";
                        break;
                    case 401:
                        errorMsg = "您输入的内容有敏感词，请重新输入！";
                        break;
                    case 409:
                        errorMsg = "群创建失败，您担任超级管理员数目到达上限！";
                        break;
                    default:
                        errorMsg = "创建群失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                // The create response must carry the new list version as the first attribute of
                // child 0 and the group as child 1.
                Owner.PersonalGroups.Version = xmlDoc.DocumentElement.ChildNodes[0].Attributes[0].Value;
                XmlNode groupNode = xmlDoc.DocumentElement.ChildNodes[1];

                // The caller's info object becomes the new group's GroupInfo, so later changes to
                // that group show on the caller's object too.
                PersonalGroup group = new PersonalGroup(Owner, groupNode.Attributes["uri"].Value);
                group.GroupInfo = info;
                // The creator is recorded as SuperManager locally, without waiting for the server
                // to confirm the role.
                group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(UserIdentity.SuperManager);
                group.UserInfo.GroupNickName = new ProposedData<string>(Owner.Nickname);
                Owner.PersonalGroups.Add(group);
                op.FireSuccessedInUiThread(EventArgs.Empty);
                OnGroupAdded(new PersonalGroupEventArgs(group));
                // The portrait upload is postponed until the group info receives a set-portrait
                // address. The handler removes itself after the first upload.
                group.GroupInfo.PropertiesChanged += AsyncCreateGroup_After_GroupInfo_PropertiesChanged;
                // The info request is what can deliver set-group-portrait-hds, which the handler
                // attached above waits for before uploading.
                AsyncGetGroupInfo(group, new AsyncBizOperation());
                AsyncGetPersonalInfo(group, new AsyncBizOperation());
                this.AsyncSubscribeGroup(group, new AsyncBizOperation(), false);
                AsyncStartGroupConversation(group);
                this.AsyncSetPresence(group, new AsyncBizOperation());
            }
        }

        /// <summary>
        /// sender is the PersonalGroupInfo, whose Owner leads back to the group; property changes
        /// that do not include SetGroupPortraitHds are ignored.
        /// </summary>
        private void AsyncCreateGroup_After_GroupInfo_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
        {
            if (e.ContainsProperty("SetGroupPortraitHds"))
            {
                PersonalGroup group = (sender as PersonalGroupInfo).Owner;
                AsyncUploadGroupPortrait(group, new AsyncBizOperation());
                group.GroupInfo.PropertiesChanged -= AsyncCreateGroup_After_GroupInfo_PropertiesChanged;
            }
        }

        /// <summary>
        /// Queues a download only when a download address is known; the worker checks the address
        /// again on the pool thread.
        /// </summary>
        public void AsyncDownLoadGroupPortrait(PersonalGroup group)
        {
            if (string.IsNullOrEmpty(group.GroupInfo.GetGroupPortraitHds))
                return;
            ThreadPool.QueueUserWorkItem(DownLoadGroupPortraitInThread, group);
        }

        /// <summary>
        /// Fetches the group portrait over HTTP, caches it when the user setting allows, stores it
        /// on the group and raises GroupInfoChanged. A failure is logged and leaves the old
        /// portrait.
        /// </summary>
        private void DownLoadGroupPortraitInThread(object context)
        {
            try
            {
                PersonalGroup group = context as PersonalGroup;
                if (string.IsNullOrEmpty(group.GroupInfo.GetGroupPortraitHds))
                    return;
                // The portrait is always requested at size 96.
                string url = group.GroupInfo.GetGroupPortraitHds + "?uri=" + group.Uri.Raw + "&size=96";

                var myHttpWebRequest = ConnectionFactory.CreateHttpWebRequest(url, group, false, true);
                // The Accept header lists the image types the request will take.
                myHttpWebRequest.Accept = "image/pjpeg;image/jpeg;image/bmp;image/x-windows-bmp;image/png;image/gif";
                Image img = null;
                using (HttpWebResponse myHttpWebResponse = ((HttpWebResponse)myHttpWebRequest.GetResponse()))
                {
                    if (myHttpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        // Any status other than OK leaves the image null, so the current portrait
                        // stays.
                        // The image keeps reading from its stream, so the body is copied into a
                        // memory stream that stays open with the image.
                        MemoryStream buffer = new MemoryStream();
                        myHttpWebResponse.GetResponseStream().CopyTo(buffer);
                        buffer.Position = 0;
                        img = Image.FromStream(buffer);
                    }
                    myHttpWebResponse.Close();
                }
                if (img != null)
                {
                    // With SaveMyInfo off, the image is shown but not written to the cache.
                    if (Owner.Configuration.UserSetting.SaveMyInfo)
                    {
                        // The crc is saved as the string's hash code, which is the form
                        // LoadGroupPortraitFromLocal compares against.
                        Owner.PersistentManager.SavePortrait(group.Uri, img, group.GroupInfo.PortraitCrc.GetHashCode());
                    }
                    group.GroupInfo.Portrait = new ProposedData<Image>(img);
                    OnGroupInfoChanged(new PersonalGroupEventArgs(group));
                }
            }
            catch (Exception err)
            {
                ClientLogger.WriteGeneral("群形象下载失败", err.ToString());
            }
        }


        //获取群列表
        public bool AsyncGetGroupList(AsyncBizOperation op)
        {
            // Requests the list of groups the user belongs to with name and identity; the status
            // becomes Loading at once and is settled by the reply, send failure or timeout
            // handler.
            Owner.PersonalGroups.GroupLoadStatus = PersonalGroupLoadStatus.Loading;
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGGetGroupList"));
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("group-list");
                // With no version, as after Clear or on first logon, the server returns the whole
                // list.
                if (!string.IsNullOrEmpty(Owner.PersonalGroups.Version))
                {
                    writer.WriteAttributeString("version", Owner.PersonalGroups.Version);
                }
                writer.WriteAttributeString("attributes", "name;identity");
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncGetGroupList;
            // Send failure and timeout also mark the list Failed but still run the follow-up work,
            // so groups loaded from the local cache are still opened and subscribed.
            req.SendMessageFailed += delegate
            {
                Owner.PersonalGroups.GroupLoadStatus = PersonalGroupLoadStatus.Failed;
                DoAfterGetGroupList();
            };
            req.WaitResponseTimeout += delegate
            {
                Owner.PersonalGroups.GroupLoadStatus = PersonalGroupLoadStatus.Failed;

                DoAfterGetGroupList();
            };
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// Merges the server's group list into the local one. The finally block runs after every
        /// path, including the early return for an unchanged version.
        /// </summary>
        private void finalResponseReceived_AsyncGetGroupList(object sender, SipResponseReceivedEventArgs e)
        {
            try
            {
                SipResponse resp = e.Response;
                AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
                // An error reply is reported to the caller and no local group is added or removed.
                if (!resp.IsOK)
                {
                    LogHelper.LogReceivedSipMessage(resp);
                    string errorMsg = string.Empty;
                    int statusCode = resp.Message.StatusCode;
                    errorMsg = "获取群列表失败！";
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
                }
                else
                {
                    // An empty body counts as nothing to change: groups stay as they are and
                    // success is not fired.
                    if (resp.Message.Body.Trim() != string.Empty)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(resp.Message.Body.Trim());
                        // If the server reports the same list version the client already holds,
                        // the method returns early. The finally block still marks the list Loaded
                        // and runs the follow-up work, so conversations, subscriptions and
                        // presence start either way.
                        if (Owner.PersonalGroups.Version == xmlDoc.DocumentElement.SelectSingleNode("group-list").Attributes["version"].Value)
                            return;
                        // The new version is stored before the entries are merged, so a later
                        // request carries it even if merging stops part-way.
                        Owner.PersonalGroups.Version = xmlDoc.DocumentElement.SelectSingleNode("group-list").Attributes["version"].Value;
                        List<string> _newGroupUris = new List<string>();
                        foreach (XmlNode node1 in xmlDoc.DocumentElement.SelectSingleNode("group-list"))
                        {
                            if (node1.Attributes["uri"] != null)
                            {
                                // Each server entry is matched by uri to an existing group or
                                // added as a new one, and its uri is kept for the removal pass
                                // below.
                                string uri = node1.Attributes["uri"].Value;
                                _newGroupUris.Add(uri);
                                PersonalGroup group;
                                if (Owner.PersonalGroups[uri] == null)
                                {
                                    group = new PersonalGroup(Owner, node1.Attributes["uri"].Value);
                                    Owner.PersonalGroups.Add(group);
                                }
                                else
                                {
                                    group = Owner.PersonalGroups[uri];
                                }
                                if (node1.Attributes["identity"].Value != null)
                                {
                                    group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>((UserIdentity)Convert.ToInt32(node1.Attributes["identity"].Value));
                                }
                                // Attributes in the list entry go through the server-data loader,
                                // so one entry can itself trigger a save or GroupInfoChanged.
                                LoadGroupInfoFromXmlNode(group, node1);
                            }
                        }
                        lock (Owner.PersonalGroups.SyncRoot)
                        {
                            // The loop walks backwards so that removing an entry does not shift
                            // the indexes still to be visited. Any local group whose uri was
                            // missing from the server list is dropped.
                            for (int i = Owner.PersonalGroups.Count - 1; i >= 0; i--)
                            {
                                PersonalGroup psgroup = Owner.PersonalGroups[i];
                                if (!_newGroupUris.Contains(psgroup.Uri.Raw))
                                {
                                    // Removed groups only leave the list here; no GroupRemoved
                                    // event is raised and their conversations are not closed.
                                    Owner.PersonalGroups.Remove(psgroup);
                                }
                            }
                        }
                        op.FireSuccessedInUiThread(EventArgs.Empty);
                        // The save comes after the merge and the removals, so the cache matches
                        // the new list.
                        SavePersonalGroupsToLocal();
                    }

                }
            }
            catch (Exception err)
            {
                ClientLogger.WriteException(err);
            }
            finally
            {
                // This runs on success, on error responses and on parse exceptions, so callers
                // waiting for the load status always see it leave Loading.
                Owner.PersonalGroups.GroupLoadStatus = PersonalGroupLoadStatus.Loaded;
                DoAfterGetGroupList();
            }

        }

        //申请加入群
        public bool AsyncApplyJoinGroup(PersonalGroup group, string description, string nickname, AsyncBizOperation op)
        {
            // Sends a join application with the given nickname and description; the passed group
            // is kept in ContextForBiz and reused by the reply handler when its uri matches.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGApplyGroup"));
            string groupUri = group.Uri.Raw;
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, groupUri, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", groupUri);
                writer.WriteAttributeString("nickname", nickname);
                writer.WriteAttributeString("desc", description);
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncApplyJoinGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }

        /// <summary>
        /// Handles the application reply; a SIP error is mapped to a message, and a success adds
        /// the group according to the result carried in the body.
        /// </summary>
        private void finalResponseReceived_AsyncApplyJoinGroup(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                switch (statusCode)
                {
                    case 403:
                        errorMsg = "群状态是禁用状态！";
                        break;
                    case 404:
                        errorMsg = "您申请的群不存在！";
                        break;
                    case 409:
                        errorMsg = "您已经达到了加入群数量的上限！";
                        break;
                    case 461:
                        errorMsg = "您已经是该群成员！";
                        break;
                    case 520:
                        errorMsg = "您要加入的群人数已经达到上限！";
                        break;
                    case 521:
                        errorMsg = "您被拒绝加入该群！";
                        break;
                    default:
                        errorMsg = "申请加入群失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode groupNode = xmlDoc.DocumentElement.SelectSingleNode("group");
                string uri = groupNode.Attributes["uri"].Value;
                PersonalGroup group = op.ContextForBiz as PersonalGroup;
                // If the group is already in the list, for example added earlier by a join notify,
                // nothing more is done and no success event is raised.
                if (Owner.PersonalGroups[uri] != null)
                    return;
                // A caller group with another uri, or none, is replaced by a new object for the
                // replied uri.
                if (group == null || group.Uri.Raw != uri)
                    group = new PersonalGroup(Owner, uri);
                groupNode = xmlDoc.DocumentElement.SelectSingleNode("status-code");
                // This status-code is an element whose value attribute carries the application
                // result, separate from the SIP status of the reply.
                int statusCode = int.Parse(groupNode.Attributes["value"].Value);

                AsyncBizOperation asyncOp = new AsyncBizOperation();
                // asyncOp is shared by the personal info, group info and subscribe requests; each
                // sets ContextForBiz to this same group, so the shared object holds the right
                // group for every reply.
                AsyncGetPersonalInfo(group, asyncOp);
                // Empty versions force full group info and a fresh portrait crc, since nothing
                // about this group is known yet.
                group.AttributeVersion = string.Empty;
                group.GroupInfo.PortraitCrc = string.Empty;
                AsyncGetGroupInfo(group, asyncOp);
                bool subpresense = false;
                // From the status: 1 means joined as a member, 2 means rejected, 3 means waiting
                // for approval. Only joined or waiting groups are subscribed, and only a joined
                // group gets a conversation and presence.
                switch (statusCode)
                {
                    case 1:
                        group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(UserIdentity.Member);
                        subpresense = true;
                        AsyncStartGroupConversation(group);
                        AsyncSetPresence(group, new AsyncBizOperation());
                        OnReplyResult(new PersonalGroupReplyResultEventArgs(group, "", "System", false));
                        break;
                    case 2:
                        group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(UserIdentity.Rejct);
                        break;
                    case 3:
                        subpresense = true;
                        group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(UserIdentity.WaitingApprove);
                        break;
                }
                op.ContextForBiz = group;
                op.FireSuccessedInUiThread(EventArgs.Empty);
                // The group is added and cached for every result, including rejection; a status
                // outside 1 to 3 adds it without changing its identity or subscribing it.
                Owner.PersonalGroups.Add(group);
                OnGroupAdded(new PersonalGroupEventArgs(group));
                SavePersonalGroupsToLocal();
                // This waits one second before subscribing. It blocks the SIP response thread for
                // that time.
                Thread.Sleep(1000);
                if (subpresense)
                    this.AsyncSubscribeGroup(group, asyncOp, false);
            }

        }





        //撤销申请
        public bool AsyncUndoApply(PersonalGroup group, AsyncBizOperation op)
        {
            // Withdraws a pending application; success is decided by the application element in
            // the reply, not only by the SIP status.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGCancelApplication"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                string groupUri = (context as PersonalGroup).Uri.Raw;
                writer.WriteStartElement("applications");
                writer.WriteStartElement("application");
                writer.WriteAttributeString("group-uri", groupUri);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncUndoApply;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }

        private void finalResponseReceived_AsyncUndoApply(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = "撤销申请失败！";
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                PersonalGroup group = op.ContextForBiz as PersonalGroup;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode appNode = xmlDoc.SelectSingleNode("applications").SelectSingleNode("application");
                int statusCode = 200;
                // The application's status code is copied to the group as text before it is
                // checked.
                if (appNode.Attributes["status-code"].Value != null)
                {
                    statusCode = int.Parse(appNode.Attributes["status-code"].Value);
                    group.GroupInfo.StatusCode = statusCode.ToString();
                }
                if (statusCode != 200)
                {
                    string statusMsg = string.Empty;
                    switch (statusCode)
                    {
                        // 404 reports that the application was not found and 522 that it was
                        // already answered; other codes get the general failure text.
                        case 404:
                            statusMsg = "找不到该申请！";
                            break;
                        case 522:
                            statusMsg = "该申请已经批复！";
                            break;
                        default:
                            statusMsg = "撤销申请失败！";
                            break;
                    }
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(statusMsg));
                }
                else
                {
                    op.ContextForBiz = group;
                    op.FireSuccessedInUiThread(EventArgs.Empty);

                    // The group is removed locally only when the application's own status code is
                    // 200.
                    Owner.PersonalGroups.Remove(group);
                    OnGroupRemoved(new PersonalGroupEventArgs(group));
                    // The unsubscribe reuses the caller's operation after success has been fired;
                    // its reply handler only logs failures.
                    this.AsyncUnsubscribeGroup(group, op);
                }
            }

        }

        /// <summary>
        /// Fetches the disclaimer text on a pool thread; with no address configured, nothing
        /// happens and the operation is not fired.
        /// </summary>
        public void AsyncGetGroupResponsibility(AsyncBizOperation op)
        {
            if (string.IsNullOrEmpty(Owner.Configuration.SystemSetting.SysClientSetting.NN_ResponsibilityDeclUrl))
                return;
            ThreadPool.QueueUserWorkItem(GetGroupResponsibilityInThread, op);
        }

        /// <summary>
        /// The text comes back in ContextForBiz. A non-OK status returns without firing either
        /// event, while an exception fires an error.
        /// </summary>
        private void GetGroupResponsibilityInThread(object context)
        {
            AsyncBizOperation op = context as AsyncBizOperation;
            try
            {

                var myHttpWebRequest = ConnectionFactory.CreateHttpWebRequest(Owner.Configuration.SystemSetting.SysClientSetting.NN_ResponsibilityDeclUrl, op, false, true);
                using (HttpWebResponse myHttpWebResponse = ((HttpWebResponse)myHttpWebRequest.GetResponse()))
                {
                    if (myHttpWebResponse.StatusCode != HttpStatusCode.OK)
                        return;
                    using (Stream stream = myHttpWebResponse.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            string result = sr.ReadToEnd();
                            op.ContextForBiz = result;
                            op.FireSuccessedInUiThread(EventArgs.Empty);
                        }

                    }

                }
            }
            catch (Exception)
            {
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("获取免责声明失败！"));
                return;
            }
        }


        /// <summary>
        /// Answers an invitation to a group: action is "1" when result is true and "2" otherwise,
        /// with the user's nickname sent as the invitee's. The outcome arrives through op.
        /// </summary>
        public void AsyncHandleGroupInvite(string groupUri, bool result, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGHandleInviteJoinGroup"));
            op.ContextForBiz = groupUri;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, groupUri, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("handle");
                writer.WriteAttributeString("group-uri", groupUri);
                writer.WriteAttributeString("invitee-nickname", Owner.Nickname);
                writer.WriteAttributeString("action", result ? "1" : "2");
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncHandleGroupInvite;
            req.WaitResponseTimeout += req_WaitResponseTimeout;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        /// <summary>
        /// Only reports the outcome; this reply does not change the group list.
        /// </summary>
        private void finalResponseReceived_AsyncHandleGroupInvite(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                switch (statusCode)
                {
                    case 400:
                        errorMsg = "请求格式错误！";
                        break;
                    case 404:
                        errorMsg = "该群已经不存在！";
                        break;
                    case 500:
                        errorMsg = "服务器内部错误！";
                        break;
                    case 434:
                        errorMsg = "您已经是该群成员！";
                        break;
                    case 409:
                        errorMsg = "该群成员数量已达上限！";
                        break;
                    case 437:
                        errorMsg = "您加入的群数量已达上限！";
                        break;
                    case 438:
                        errorMsg = "您不是该群的被邀请者！";
                        break;
                    case 439:
                        errorMsg = "您没有开通飞信服务！";
                        break;
                    default:
                        errorMsg = "处理邀请失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
                return;
            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 订阅群
        /// </summary>
        /// <param name="group"></param>
        /// <param name="op"></param>
        public void AsyncSubscribeAllGroup(AsyncBizOperation op, bool subPresense)
        {
            // A null group makes AsyncSubscribeGroup list every group held when the body is built.
            AsyncSubscribeGroup(null, op, subPresense);
        }

        /// <summary>
        /// ContextForBiz holds the group, or null for all groups; the reply handler reads groups
        /// from the body rather than from it.
        /// </summary>
        public void AsyncSubscribeGroup(PersonalGroup group, AsyncBizOperation op, bool subPresense)
        {
            // Subscribe and unsubscribe share one call id taken at logon, and each request gets
            // the next sequence number from _subscribeCesq. Requests therefore belong to one
            // dialog and must be numbered in the order they are created.
            SipRequest req = Owner.CreateSipRequest("SUB", _subscribeCallId, _subscribeCesq++);
            req.Message.AddHeader(new SipcEventHeader("PGPresence"));
            op.ContextForBiz = group;
            req.Context = op;

            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                PersonalGroup grp = context as PersonalGroup;
                List<PersonalGroup> groupList = new List<PersonalGroup>();
                // A null group means every group in the list at the time the body is built.
                if (grp == null)
                {
                    lock (Owner.PersonalGroups.SyncRoot)
                    {
                        foreach (PersonalGroup group1 in Owner.PersonalGroups)
                        {
                            groupList.Add(group1);
                        }
                    }

                }
                else
                {
                    groupList.Add(grp);
                }
                writer.WriteStartElement("subscription");
                writer.WriteStartElement("groups");
                foreach (PersonalGroup group1 in groupList)
                {
                    writer.WriteStartElement("group");
                    writer.WriteAttributeString("uri", group1.Uri.Raw);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("presence");
                writer.WriteStartElement("basic");
                writer.WriteAttributeString("attributes", "all");
                writer.WriteEndElement();
                writer.WriteStartElement("member");
                // Full member presence is requested only when requested by the caller. Otherwise
                // only identities are subscribed, which is lighter for groups whose members are
                // not loaded.
                if (subPresense)
                    writer.WriteAttributeString("attributes", "all");
                else
                    writer.WriteAttributeString("attributes", "identity");
                writer.WriteEndElement();
                // Basic group attributes and management data are always requested in full; only
                // the member part depends on subPresense.
                writer.WriteStartElement("management");
                writer.WriteAttributeString("attributes", "all");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncSubscribeGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        /// <summary>
        /// Applies a subscription reply and, on the first successful non-empty reply, starts the
        /// refresh timer.
        /// </summary>
        private void finalResponseReceived_AsyncSubscribeGroup(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            if (!resp.IsOK)
            {
                // A failed reply is only logged: no caller is told and the refresh timer is not
                // registered.
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
            }
            else
            {
                // An empty body also returns before the timer check, so a later non-empty reply
                // can still register it.
                if (resp.Message.Body.Trim() == string.Empty)
                    return;

                int time;
                // Only the first successful subscription response registers the refresh timer.
                // Later responses, including those from the refresh itself, never reschedule it,
                // so a changed Expires value from the server is not picked up.
                if (!GlobalTimer.IsHandlerRegistered(KeepSubscribe_Tick))
                {
                    // The default lifetime is 7200 * 3 + 3600 = 25200 seconds, used only when the
                    // response carries no Expires header.
                    time = 7200 * 3 + 3600;
                    if (resp.Message.Expires != null)
                    {
                        time = resp.Message.Expires.Seconds;
                    }
                    // The refresh is scheduled 1800 seconds before expiry, so the default gives
                    // 25200 - 1800 = 23400, which is handed to the timer as 234000.
                    time = time - 1800;
                    GlobalTimer.Register(KeepSubscribe_Tick, time * 10);
                }
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                // //groups finds the groups element at any depth in the reply.
                XmlNode groupsNode = xmlDoc.SelectSingleNode("//groups");
                LoadSubscribeFromXmlNode(groupsNode);
            }
        }

        /// <summary>
        /// Timer callback that renews subscriptions one request per group, under the list lock.
        /// </summary>
        private void KeepSubscribe_Tick(object sender, EventArgs e)
        {
            ClientLogger.WriteGeneral("订阅群:KeepSubscribe");
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {

                    // Refresh asks for full presence only in groups whose members have been
                    // loaded.
                    AsyncSubscribeGroup(group, new AsyncBizOperation(), group.Members.Count > 0);
                }
            }
        }
        /// <summary>
        /// Unsubscribes all groups in one request with a fresh operation; in this class it is
        /// called from AsyncDoLogout.
        /// </summary>
        public void AsyncUnsubscribeAllGroup()
        {
            AsyncUnsubscribeGroup(null, new AsyncBizOperation());
        }

        public void AsyncUnsubscribeGroup(PersonalGroup group, AsyncBizOperation op)
        {
            // The Expires: 0 header turns this SUB into an unsubscribe. A null group unsubscribes
            // every group currently in the list.
            SipRequest req = Owner.CreateSipRequest("SUB", _subscribeCallId, _subscribeCesq++);
            req.Message.AddHeader(new SipcEventHeader("PGPresence"));
            req.Message.AddHeader(new SipcExpiresHeader(0));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("subscription");
                writer.WriteStartElement("groups");
                // The group list is read when the body is built, under the list lock.
                if (context != null)
                {
                    writer.WriteStartElement("group");
                    PersonalGroup grp = context as PersonalGroup;
                    writer.WriteAttributeString("uri", grp.Uri.Raw);
                    writer.WriteEndElement();
                }
                else
                {
                    lock (Owner.PersonalGroups.SyncRoot)
                    {
                        foreach (PersonalGroup group1 in Owner.PersonalGroups)
                        {
                            writer.WriteStartElement("group");
                            writer.WriteAttributeString("uri", group1.Uri.Raw);
                            writer.WriteEndElement();
                        }
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncUnsubscribeGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        /// <summary>
        /// Failures are logged only; the unsubscribe is not retried.
        /// </summary>
        private void finalResponseReceived_AsyncUnsubscribeGroup(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                ClientLogger.WriteGeneral("退订群失败");
            }
        }


        /// <summary>
        /// Asks to leave a group; the group is removed locally only when the reply succeeds.
        /// </summary>
        public void AsyncExitGroup(PersonalGroup group, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGQuitGroup"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", (context as PersonalGroup).Uri.Raw);
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncExitGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        private void finalResponseReceived_AsyncExitGroup(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                // 403 reports that the user is the super manager and 409 that the user is not a
                // member; other codes get the general failure text.
                switch (statusCode)
                {
                    case 403:
                        errorMsg = "请求用户是超级管理员！";
                        break;
                    case 409:
                        errorMsg = "请求用户不是群成员！";
                        break;
                    default:
                        errorMsg = "退出群失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode groupNode = xmlDoc.DocumentElement.SelectSingleNode("group");
                // The reply may carry the new list version, which is stored for the next list
                // request.
                if (groupNode.Attributes["group-list-version"] != null)
                {
                    Owner.PersonalGroups.Version = groupNode.Attributes["group-list-version"].Value;
                }
                Owner.PersonalGroups.Remove(group);
                OnGroupRemoved(new PersonalGroupEventArgs(group));
                // The group must leave the list before DoAfterDeleteGroup saves, so the cache no
                // longer holds it.
                DoAfterDeleteGroup(group);
            }

        }




        /// <summary>
        /// 获取群属性
        /// </summary>
        /// <param name="group"></param>
        /// <param name="op"></param>
        public void AsyncGetAllGroupInfo(AsyncBizOperation op)
        {
            // One request covers all groups; each group element carries its own attributes version
            // when known.
            AsyncGetGroupInfo(null, op);
        }
        /// <summary>
        /// Requests all attributes for one group, or every group when group is null. The reply
        /// handler reads groups by uri from the body and does not fire op.
        /// </summary>
        public void AsyncGetGroupInfo(PersonalGroup group, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGGetGroupInfo"));
            req.Context = op;
            op.ContextForBiz = group;
            StringWriter sw = new StringWriter();

            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                PersonalGroup grp = context as PersonalGroup;
                writer.WriteStartElement("groups");
                writer.WriteAttributeString("attributes", "all");
                List<PersonalGroup> groupList = new List<PersonalGroup>();
                if (grp == null)
                {
                    lock (Owner.PersonalGroups.SyncRoot)
                    {
                        foreach (PersonalGroup group1 in Owner.PersonalGroups)
                        {
                            groupList.Add(group1);
                        }
                    }

                }
                else
                {
                    groupList.Add(grp);
                }
                foreach (PersonalGroup group1 in groupList)
                {
                    writer.WriteStartElement("group");
                    writer.WriteAttributeString("uri", group1.Uri.Raw);
                    // A known attributes version lets the server skip unchanged groups. New or
                    // joined groups clear it to receive everything.
                    if (!string.IsNullOrEmpty(group1.AttributeVersion))
                    {
                        writer.WriteAttributeString("attributes-version", group1.AttributeVersion);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncGetGroupsInfo;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        /// <summary>
        /// Failures are logged only. On success the first child of the root holds the groups passed
        /// to LoadGroupsInfoFromXmlNode.
        /// </summary>
        private void finalResponseReceived_AsyncGetGroupsInfo(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
            }
            else
            {
                if (resp.Message.Body.Trim() == string.Empty)
                    return;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode groupsNode = xmlDoc.DocumentElement.ChildNodes[0];
                LoadGroupsInfoFromXmlNode(groupsNode);
            }
        }


        /// <summary>
        /// 更新个人群属性
        /// </summary>
        /// <param name="group">更新的群</param>
        /// <param name="op"></param>
        public void AsyncUpdatePersonalInfo(PersonalGroup group, AsyncBizOperation op)
        {
            // Sends the user's own settings for a group, taken from the group's UserInfo when the
            // body is built.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGUpdatePersonalInfo"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                PersonalGroup grp = context as PersonalGroup;
                writer.WriteStartElement("personal-properties");

                writer.WriteStartElement("personal-property");
                writer.WriteAttributeString("group-uri", grp.Uri.Raw);
                // The nickname is sent only when a new one was proposed. Both receive policies are
                // always sent. SMS is sent as "1" for on and "2" for off.
                if (grp.UserInfo.GroupNickName.ProposedValue != null)
                {
                    writer.WriteAttributeString("group-nickname", grp.UserInfo.GroupNickName.Value);
                }
                writer.WriteAttributeString("sms-recv-policy", (bool)grp.UserInfo.GroupReceiveSMSPolicy ? "1" : "2");
                writer.WriteAttributeString("msg-recv-policy", ((int)grp.UserInfo.GroupReceiveMessagePolicy.Value).ToString());
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncUpdatePersonalInfo;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            // Proposed values are reset as soon as the request is sent, not when the reply
            // arrives. A failed reply does not restore them.
            group.UserInfo.InnerResetProposedProperties();
        }

        private void finalResponseReceived_AsyncUpdatePersonalInfo(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = "修改群个人属性失败！";
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                string errorMsg = string.Empty;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                // The status sits on the first personal-property element inside the root's first
                // child; the same element is then read back as the server's copy of the settings.
                XmlNode statusNode = xmlDoc.DocumentElement.ChildNodes[0].ChildNodes[0];
                int statusCode = 200;
                if (statusNode.Attributes["status-code"].Value != null)
                {
                    statusCode = int.Parse(statusNode.Attributes["status-code"].Value);
                    group.GroupInfo.StatusCode = statusCode.ToString();
                }
                if (statusCode != 200)
                {
                    // 401 reports that the in-group nickname was refused for its content; other
                    // codes fall back to the general failure text.
                    switch (statusCode)
                    {
                        case 400:
                            errorMsg = "修改群个人属性失败，请确认您的输入内容中是否有敏感词或非法字符！";
                            break;
                        case 403:
                            errorMsg = "群状态为禁用！";
                            break;
                        case 404:
                            errorMsg = "用户不是群成员或群不存在！";
                            break;
                        case 401:
                            errorMsg = "修改群个人属性失败，群内昵称含有敏感词！";
                            break;
                        default:
                            errorMsg = "修改群个人属性失败！";
                            break;
                    }
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
                }
                else
                {
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                    LoadPersonalInfoFromXmlNode(statusNode, group);
                    // On success the returned settings are applied and the cache is saved.
                    SavePersonalGroupsToLocal();
                }
            }
        }

        /// <summary>
        /// One personal-info request per group, each with its own operation, sent under the list
        /// lock.
        /// </summary>
        private void AsyncGetAllPersonalInfo()
        {
            lock (Owner.PersonalGroups.SyncRoot)
            {
                foreach (PersonalGroup group in Owner.PersonalGroups)
                {
                    AsyncGetPersonalInfo(group, new AsyncBizOperation());
                }
            }
        }


        /// <summary>
        /// Requests the user's own settings for one group; the reply handler reads the group back
        /// from ContextForBiz.
        /// </summary>
        public void AsyncGetPersonalInfo(PersonalGroup group, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGGetPersonalInfo"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("personal-properties");
                writer.WriteAttributeString("attributes", "all");
                writer.WriteStartElement("personal-property");
                writer.WriteAttributeString("group-uri", (context as PersonalGroup).Uri.Raw);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncGetPersonalProperty;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        private void finalResponseReceived_AsyncGetPersonalProperty(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = "获取群个人属性失败！";
                ClientLogger.WriteGeneral(errorMsg + group.Uri.Raw);
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                // //personal-properties finds the element at any depth; its first child is this
                // group's entry.
                XmlNode propntsNode = xmlDoc.SelectSingleNode("//personal-properties").ChildNodes[0];
                int statusCode = 200;
                if (propntsNode.Attributes["status-code"].Value != null)
                {
                    statusCode = int.Parse(propntsNode.Attributes["status-code"].Value);
                    group.GroupInfo.StatusCode = statusCode.ToString();
                }
                if (statusCode != 200)
                {
                    string errorMsg = string.Empty;
                    int errCode = statusCode;
                    if (errCode == 404)
                    {
                        errorMsg = "用户不是群成员或群不存在！";
                        // A 404 means the user is no longer in this group. Setting the list
                        // version to "0" makes the list fetch return changes, so stale groups are
                        // removed.
                        Owner.PersonalGroups.Version = "0";
                        // The list request reuses op and sets the list status to Loading; its
                        // reply later runs DoAfterGetGroupList again, repeating the follow-up
                        // requests for the remaining groups.
                        AsyncGetGroupList(op);
                    }
                    else
                    {
                        errorMsg = "获取群个人属性失败！";
                    }
                    ClientLogger.WriteGeneral(errorMsg + group.Uri.Raw);

                }
                else
                {
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                    LoadPersonalInfoFromXmlNode(propntsNode, group);
                }
            }
        }

        /// <summary>
        /// Requests a group's members with uri, nicknames and identity, sending the cached major
        /// and minor versions when known.
        /// </summary>
        public void AsyncGetGroupMemberList(PersonalGroup group, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGGetGroupMembers"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                PersonalGroup grp = context as PersonalGroup;
                writer.WriteStartElement("groups");
                writer.WriteAttributeString("attributes", "member-uri;member-nickname;member-iicnickname;member-identity");
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", grp.Uri.Raw);
                if (!string.IsNullOrEmpty(grp.Members.MainVersion))
                {
                    writer.WriteAttributeString("members-major-version", grp.Members.MainVersion);
                }
                if (!string.IsNullOrEmpty(grp.Members.SecondVersion))
                {
                    writer.WriteAttributeString("members-minor-version", grp.Members.SecondVersion);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncGetGroupMemberList;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            // Send failure and timeout mark the group Failed, raise the status change with success
            // false and still re-subscribe the group.
            req.SendMessageFailed += delegate
            {
                group.MemberLoadStatus = PersonalGroupLoadStatus.Failed;
                group.OnMemberLoadStatusChanged(new GroupLoadStatusChangedEventArgs(PersonalGroupLoadStatus.Failed, false));
                DoAfterGetGroupMemberList(group);
            };
            req.WaitResponseTimeout += delegate
            {
                group.MemberLoadStatus = PersonalGroupLoadStatus.Failed;
                group.OnMemberLoadStatusChanged(new GroupLoadStatusChangedEventArgs(PersonalGroupLoadStatus.Failed, false));
                DoAfterGetGroupMemberList(group);
            };

            Owner.SendSipMessage(req);

        }

        /// <summary>
        /// Starts a member load for a group at most once: the cache is read into the group,
        /// listeners are told it is Loading, and the server request follows.
        /// </summary>
        public void GetGroupMemberList(PersonalGroup group, AsyncBizOperation op)
        {
            lock (group.Members.SyncObject)
            {
                // Members load only once per group: a status other than None, including Failed,
                // skips this whole block. The local cache is read before the server request, so
                // members show at once and are replaced when the response arrives.
                if (group.MemberLoadStatus == PersonalGroupLoadStatus.None)
                {
                    // _loadGroup passes the target group to the LoadMemberListFromLocal callback.
                    // It is a single field, so two loads that overlap would share it.
                    _loadGroup = group;
                    group.MemberLoadStatus = PersonalGroupLoadStatus.Loading;
                    Owner.PersistentManager.LoadPersonalGroups(LoadMemberListFromLocal);
                    // Listeners see Loading after the cached members have been added.
                    group.OnMemberLoadStatusChanged(new GroupLoadStatusChangedEventArgs(group.MemberLoadStatus, true));
                    AsyncGetGroupMemberList(group, op);
                }
            }
        }

        private void finalResponseReceived_AsyncGetGroupMemberList(object sender, SipResponseReceivedEventArgs e)
        {
            // sucessed becomes true only after the old list has been cleared, so the final event
            // tells listeners whether the members were replaced.
            bool sucessed = false;
            // loadStatus starts as Loaded, so the early returns for an empty body or no member
            // entries still finish as Loaded.
            PersonalGroupLoadStatus loadStatus = PersonalGroupLoadStatus.Loaded;
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;
            try
            {
                if (!resp.IsOK)
                {
                    loadStatus = PersonalGroupLoadStatus.Failed;
                    LogHelper.LogReceivedSipMessage(resp);
                    string errorMsg = string.Empty;
                    int statusCode = resp.Message.StatusCode;
                    errorMsg = "获取群个人属性失败！";
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
                }
                else
                {
                    // Success is fired before the body is parsed.
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                    if (string.IsNullOrEmpty(resp.Message.Body.Trim()))
                        return;
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resp.Message.Body.Trim());
                    // The member entries sit in the first child of the root's first child.
                    XmlNode memberNode = xmlDoc.DocumentElement.ChildNodes[0].ChildNodes[0];
                    // A response with no member entries leaves the cached list and its versions
                    // untouched.
                    if (memberNode.ChildNodes.Count == 0)
                        return;
                    string oldMainVersion = group.Members.MainVersion;
                    string oldSecVersion = group.Members.SecondVersion;
                    if (memberNode.Attributes["status-code"].Value != null)
                    {
                        group.GroupInfo.StatusCode = memberNode.Attributes["status-code"].Value;
                    }
                    //如果持久化信息有不一致的地方修改
                    if (memberNode.Attributes["member-list-major-version"].Value != null)
                    {
                        group.Members.MainVersion = memberNode.Attributes["member-list-major-version"].Value;
                    }
                    if (memberNode.Attributes["member-list-minor-version"].Value != null)
                    {
                        group.Members.SecondVersion = memberNode.Attributes["member-list-minor-version"].Value;
                    }

                    // Block flags are kept only on the client. They are saved by uri before the
                    // list is cleared and put back on members that are still present after the
                    // rebuild.
                    List<string> blockedList = new List<string>();
                    foreach (PersonalGroupMember tempMmber in group.Members)
                    {
                        if (tempMmber.GroupMemeberInfo.IsBlocked == true)
                        {
                            blockedList.Add(tempMmber.Uri.Raw);
                        }
                    }
                    // Members missing from the reply disappear from the list here.
                    group.Members.Clear();
                    sucessed = true;
                    foreach (XmlNode node in memberNode.ChildNodes)
                    {

                        PersonalGroupMember newMem = new PersonalGroupMember(Owner, node.Attributes["uri"].Value, group);

                        LoadMemberInfoFromXmlNode(node, newMem);
                        // Every member from the server starts unblocked. Only the uris saved above
                        // get the flag back.
                        newMem.GroupMemeberInfo.IsBlocked = new ProposedData<bool>(false);
                        group.Members.Add(newMem);
                    }
                    // Example: if A and B were blocked and the reply lists B and C, B comes back
                    // blocked, C is unblocked and A is gone.
                    if (blockedList.Count > 0)
                    {
                        for (int i = 0; i < blockedList.Count; i++)
                        {
                            if (group.Members[blockedList[i]] != null)
                            {
                                group.Members[blockedList[i]].GroupMemeberInfo.IsBlocked = new ProposedData<bool>(true);
                            }
                        }
                    }
                    // The cache is written only when the major or minor version changed, which
                    // saves disk writes on unchanged lists.
                    if (oldMainVersion != group.Members.MainVersion || oldSecVersion != group.Members.SecondVersion)
                    {
                        SavePersonalGroupsToLocal();
                    }
                }
            }
            catch (Exception err)
            {
                ClientLogger.WriteException(err);
            }
            finally
            {
                // Whatever the outcome, the load status is published and the group is subscribed
                // again. Members are subscribed with full presence, because
                // DoAfterGetGroupMemberList passes true.
                group.MemberLoadStatus = loadStatus;
                group.OnMemberLoadStatusChanged(new GroupLoadStatusChangedEventArgs(loadStatus, sucessed));
                DoAfterGetGroupMemberList(group);
            }
        }

        /// <summary>
        /// 全局群成员状态
        /// </summary>
        /// <param name="op"></param>
        public void AsyncSetAllGroupPresence(AsyncBizOperation op)
        {
            // One request publishes presence to every group held when the body is built.
            AsyncSetPresence(null, op);
        }
        public void AsyncSetPresence(PersonalGroup group, AsyncBizOperation op)
        {
            // Callers pass no explicit value, so the value follows the user's invisibility at send
            // time.
            AsyncSetPresence(group, op, null);
        }
        /// <summary>
        /// presence is null from every call in this class, so the value is chosen inside the body
        /// writer when the request is built.
        /// </summary>
        private void AsyncSetPresence(PersonalGroup group, AsyncBizOperation op, string presence)
        {
            op.ContextForBiz = group;
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGSetPresence"));
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                // The delegate uses the captured group rather than its context argument; both are
                // the same object.
                PersonalGroup grp = group;
                writer.WriteStartElement("groups");
                // With no explicit value, the presence is 400 when visible and 0 when invisible.
                // The self entry in each group is set to the same pair of values when the reply
                // arrives.
                if (presence == null)
                {
                    presence = "400";
                    if (Owner.Presence.MainPresence == Imps.Common.MainPresence.Invisible)
                        presence = "0";
                }
                if (grp != null)
                {
                    writer.WriteStartElement("group");
                    writer.WriteAttributeString("uri", grp.Uri.Raw);
                    writer.WriteStartElement("presence");
                    writer.WriteStartElement("basic");
                    writer.WriteAttributeString("value", presence);
                    writer.WriteAttributeString("client-type", "PC");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                else
                {
                    lock (Owner.PersonalGroups.SyncRoot)
                    {
                        foreach (PersonalGroup group1 in Owner.PersonalGroups)
                        {
                            writer.WriteStartElement("group");
                            writer.WriteAttributeString("uri", group1.Uri.Raw);
                            writer.WriteStartElement("presence");
                            writer.WriteStartElement("basic");
                            writer.WriteAttributeString("value", presence);
                            writer.WriteAttributeString("client-type", "PC");
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                    }
                }

                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncSetPresence;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        /// <summary>
        /// On success, updates the user's own member entry in each affected group to match what was
        /// sent.
        /// </summary>
        private void finalResponseReceived_AsyncSetPresence(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = "改变在线状态失败！";
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
                PersonalGroup singleGroup = op.ContextForBiz as PersonalGroup;
                List<PersonalGroup> groups = new List<PersonalGroup>();
                // A null group in ContextForBiz means the request covered all groups, so every
                // group in the list is updated.
                if (singleGroup != null)
                {
                    groups.Add(singleGroup);
                }
                else
                {
                    foreach (PersonalGroup group1 in Owner.PersonalGroups)
                    {
                        groups.Add(group1);
                    }
                }
                foreach (PersonalGroup g in groups)
                {
                    PersonalGroupMember self = g.Members[Owner.Uri.Raw];
                    if (self != null)
                    {

                        // The entry gets 0 when the user is invisible and 400 otherwise, and each
                        // group raises its own MembersInfoChanged event; groups whose members are
                        // not loaded have no entry and are skipped.
                        self.Presence.RealValue = Owner.Presence.MainPresence == Imps.Common.MainPresence.Invisible ? 0 : 400;
                        List<PersonalGroupMember> listmem = new List<PersonalGroupMember>();
                        listmem.Add(self);
                        OnMembersInfoChanged(new GroupMembersInfoChangedEventArgs(listmem));
                    }
                }

            }
        }

        /// <summary>
        /// Each call flips the flag, so a second call unblocks again; the new value is read from
        /// IsBlocked.Value.
        /// </summary>
        public void AsyncBlockMember(PersonalGroupMember member)
        {
            // Blocking only switches a local flag. It is saved and shown at once, and nothing is
            // sent to the server.
            member.GroupMemeberInfo.IsBlocked = new ProposedData<bool>(!member.GroupMemeberInfo.IsBlocked.Value);
            SavePersonalGroupsToLocal();
            List<PersonalGroupMember> listmem = new List<PersonalGroupMember>();
            listmem.Add(member);
            OnMembersInfoChanged(new GroupMembersInfoChangedEventArgs(listmem));
        }


        /// <summary>
        /// 更新群属性
        /// </summary>
        public void AsyncUpdateGroupInfo(PersonalGroup group, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGUpdateGroupInfo"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                PersonalGroup grp = context as PersonalGroup;
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", grp.Uri.Raw);
                // Name, introduce and bulletin are sent whenever a proposal exists, even an empty
                // one; category only when the proposal is non-empty.
                if (grp.GroupInfo.Name.ProposedValue != null)
                {
                    writer.WriteAttributeString("name", grp.GroupInfo.Name.ToString());
                }
                if (!string.IsNullOrEmpty(grp.GroupInfo.Category.ProposedValue))
                {
                    writer.WriteAttributeString("category", grp.GroupInfo.Category.ToString());
                }
                if (grp.GroupInfo.Introduce.ProposedValue != null)
                {
                    writer.WriteAttributeString("introduce", grp.GroupInfo.Introduce.ToString());
                }
                if (grp.GroupInfo.Bulletin.ProposedValue != null)
                {
                    writer.WriteAttributeString("bulletin", grp.GroupInfo.Bulletin.ToString());
                }
                // The search flag and validation type are always sent. Name, category, introduce
                // and bulletin are sent only when a new value is proposed.
                writer.WriteAttributeString("enable-searched", (bool)grp.GroupInfo.EnableSearched ? "1" : "2");
                writer.WriteAttributeString("valid-type", ((int)grp.GroupInfo.ValidateType.Value).ToString());
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncUpdateGroupInfo;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            // As with personal info, proposed group values are reset once the request is sent.
            group.GroupInfo.InnerResetProposedProperties();
        }

        /// <summary>
        /// Handles the update reply; success applies the returned group element as server data.
        /// </summary>
        private void finalResponseReceived_AsyncUpdateGroupInfo(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;

            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                switch (statusCode)
                {
                    case 400:
                        errorMsg = "更新群信息失败，请确认您的输入内容中是否有敏感词或非法字符！";
                        break;
                    case 401:
                        errorMsg = "更新群信息失败，群名称、群公告或群简介中包含敏感词！";
                        break;
                    case 403:
                        errorMsg = "用户非超级管理员且群状态为禁用！";
                        break;
                    case 461:
                        errorMsg = "用户不是管理员或超级管理员！";
                        break;
                    default:
                        errorMsg = "更新群信息失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode groupNode = xmlDoc.DocumentElement.ChildNodes[0];
                // Going through the server-data loader can save the cache and raise
                // GroupInfoChanged.
                LoadGroupInfoFromXmlNode(group, groupNode);
            }
        }

        /// <summary>
        /// 设置群成员的权限
        /// </summary>
        /// <param name="member"></param>
        /// <param name="op"></param>
        public void AsyncSetMemberPermission(PersonalGroupMember member, AsyncBizOperation op)
        {
            // Asks to set a member's role to GroupUserIdentity.Value as it stands when the body is
            // built; the reply handler then drops or commits that value.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGSetMemberPermission"));
            op.ContextForBiz = member;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, member, delegate(XmlWriter writer, object context)
            {
                PersonalGroupMember mem = context as PersonalGroupMember;
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", mem.OwnerGroup.Uri.Raw);
                writer.WriteStartElement("member");
                writer.WriteAttributeString("uri", mem.Uri.Raw);
                // The role is sent as its integer value in the permission attribute.
                writer.WriteAttributeString("permission", ((int)mem.GroupMemeberInfo.GroupUserIdentity.Value).ToString());
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncSetMemberPermission;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        private void finalResponseReceived_AsyncSetMemberPermission(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroupMember member = op.ContextForBiz as PersonalGroupMember;
            if (!resp.IsOK)
            {
                // On failure the proposed role is dropped, so the member shows the role it had
                // before.
                member.GroupMemeberInfo.GroupUserIdentity.RemoveProposedValue();
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                // The reply status picks the message; 436 and 438 carry the longer texts about
                // group limits, and unlisted codes get the general failure text.
                switch (statusCode)
                {
                    case 403:
                        errorMsg = "群状态为禁止！";
                        break;
                    case 404:
                        errorMsg = "群不存在！";
                        break;
                    case 433:
                        errorMsg = "执行者权限不足！";
                        break;
                    case 434:
                        errorMsg = "被指定者不是群成员！";
                        break;
                    case 435:
                        errorMsg = "该成员已经是指定角色！";
                        break;
                    case 436:
                        errorMsg = "由于您指定的用户目前已经拥有两个群，无法再指定，请重新选择其他成员指定。";
                        break;
                    case 437:
                        errorMsg = " 管理员人数达到系统上限！";
                        break;
                    case 438:
                        errorMsg = "您目前加入群的数量已达到上限，不能进行群转让操作。您需要退出一个群后，方可进行转让。";
                        break;
                    default:
                        errorMsg = "设定权限失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));

            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode memberNode = xmlDoc.SelectSingleNode("//member");
                // On success the current value is stored again as a fresh ProposedData, which
                // publishes the new role as the member's actual one.
                member.GroupMemeberInfo.GroupUserIdentity = new ProposedData<UserIdentity>(member.GroupMemeberInfo.GroupUserIdentity.Value);
                List<PersonalGroupMember> listmem = new List<PersonalGroupMember>();
                listmem.Add(member);
                OnMembersInfoChanged(new GroupMembersInfoChangedEventArgs(listmem));
            }
        }

        /// <summary>
        /// 审批用户申请
        /// </summary>
        public void AsyncHandleGroupJoin(PersonalGroupMember member, string approveAdvice, string note, AsyncBizOperation op)
        {
            // Sends an answer to a join application: the group and applicant come from member, and
            // the advice and note are sent as given.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGHandleApplication"));
            op.ContextForBiz = member;
            req.Context = op;
            StringWriter sw = new StringWriter();
            // The context argument is null because the delegate captures member, approveAdvice and
            // note directly.
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("authorizes");
                writer.WriteStartElement("authorize");
                writer.WriteAttributeString("group-uri", member.OwnerGroup.Uri.Raw);
                writer.WriteAttributeString("apply-user-uri", member.Uri.Raw);
                writer.WriteAttributeString("approve-advice", approveAdvice);
                writer.WriteAttributeString("note", note);
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncHandleGroupJoin;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }


        /// <summary>
        /// 处理审批用户申请操作成功之后的逻辑
        /// </summary>
        private void finalResponseReceived_AsyncHandleGroupJoin(object sender, SipResponseReceivedEventArgs e)
        {
            // A failed SIP reply is only logged and op is not fired; a successful one is judged by
            // the authorize element's status code.
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroupMember member = op.ContextForBiz as PersonalGroupMember;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                return;
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                XmlNode authorizeNode = xmlDoc.SelectSingleNode("//authorize");
                int statusCode = 200;
                // The attribute must be present. Its value decides success, and it is also stored
                // as the group's status code.
                if (authorizeNode.Attributes["status-code"].Value != null)
                {
                    statusCode = int.Parse(authorizeNode.Attributes["status-code"].Value);
                    member.OwnerGroup.GroupInfo.StatusCode = statusCode.ToString();
                }
                if (statusCode != 200)
                {
                    string errorMsg = string.Empty;
                    switch (statusCode)
                    {
                        case 403:
                            errorMsg = "群被禁用！";
                            break;
                        case 404:
                            errorMsg = "此用户可能已经退出了该群！";
                            break;
                        case 409:
                            errorMsg = "群成员数量达到上限！";
                            break;
                        case 410:
                            errorMsg = "申请用户关闭服务或销户！";
                            break;
                        case 431:
                            errorMsg = "审批者不是管理员或超级管理员！";
                            break;
                        case 432:
                            errorMsg = "申请已经被审批。";
                            break;
                        default:
                            errorMsg = "审批用户申请失败！";
                            break;
                    }
                    // ErrorCode carries the numeric status, so a caller can tell 432, the
                    // already-answered case, from other failures.
                    var ex = new ImpsErrorEventArgs(errorMsg);
                    ex.ErrorCode = statusCode;
                    op.FireImpsErrorInUiThread(ex);
                }
                else
                {
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                }

            }

        }

        public void AsyncDeleteGroupMember(PersonalGroupMember member, AsyncBizOperation op)
        {
            // Asks to remove a member from its group; the member is kept in ContextForBiz for the
            // reply.
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGDeleteGroupMember"));
            op.ContextForBiz = member;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, member, delegate(XmlWriter writer, object context)
            {
                PersonalGroupMember mem = context as PersonalGroupMember;
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", mem.OwnerGroup.Uri.Raw);
                writer.WriteStartElement("member");
                writer.WriteAttributeString("uri", mem.Uri.Raw);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncDeleteGroupMember;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
        }

        private void finalResponseReceived_AsyncDeleteGroupMember(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroupMember member = op.ContextForBiz as PersonalGroupMember;
            PersonalGroup group = member.OwnerGroup;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = "删除群成员失败！";
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(resp.Message.Body.Trim());
                // The reply's root must be group with a member child carrying the status code.
                XmlNode groupNode = xmlDoc.SelectSingleNode("group").SelectSingleNode("member");
                int statusCode = 200;
                if (groupNode.Attributes["status-code"].Value != null)
                {
                    statusCode = int.Parse(groupNode.Attributes["status-code"].Value);
                }
                if (statusCode != 200)
                {
                    LogHelper.LogReceivedSipMessage(resp);
                    string errorMsg = string.Empty;
                    int errCode = statusCode;
                    switch (errCode)
                    {
                        case 403:
                            errorMsg = "群被禁用！";
                            break;
                        case 404:
                            errorMsg = "群不存在！";
                            break;
                        case 433:
                            errorMsg = "执行者权限不足！";
                            break;
                        default:
                            errorMsg = "删除群成员失败！";
                            break;
                    }
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
                }
                else
                {
                    op.FireSuccessedInUiThread(EventArgs.Empty);
                    // On success the member leaves the list and MemberDeleted is raised with an
                    // empty admin name; this handler does not save the cache.
                    group.Members.Remove(member);
                    OnMemberDeleted(new GroupMemberDeletedEventArgs("", member));
                }
            }

        }


        /// <summary>
        /// 群形象上传
        /// </summary>
        public void AsyncUploadGroupPortrait(PersonalGroup group, AsyncBizOperation op)
        {
            // Runs the upload on a pool thread; the group travels in op.ContextForBiz.
            op.ContextForBiz = group;
            ThreadPool.QueueUserWorkItem(UploadPortraitInThread, op);
        }

        /// <summary>
        /// Encodes the portrait as JPEG, checks its size, posts it to the set-portrait address,
        /// stores the response as the new crc and then downloads the portrait back.
        /// </summary>
        private void UploadPortraitInThread(object data)
        {
            AsyncBizOperation op = (AsyncBizOperation)data;
            PersonalGroup group = (PersonalGroup)op.ContextForBiz;
            try
            {
                // With no upload address or no portrait, the upload stops with an error reported
                // through op.
                if (string.IsNullOrEmpty(group.GroupInfo.SetGroupPortraitHds))
                {
                    //错误...
                    if (op != null)
                    {
                        ClientLogger.WriteGeneral(string.Format("上传群形象的地址不存在{0}", group.Uri.Raw));
                        op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("更新群形象失败！"));
                    }
                    return;
                }
                if (group.GroupInfo.Portrait.Value == null)
                {
                    //错误...
                    if (op != null)
                    {
                        ClientLogger.WriteGeneral(string.Format("群形象为空,{0}", group.Uri.Raw));
                        op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("更新群形象失败！"));
                    }
                    return;
                }
                HttpWebRequest myHttpWebRequest = null;

                using (MemoryStream stream = new MemoryStream())
                {
                    try
                    {
                        ImageHelper.TryGetHighQualifiedJpegStream(stream, group.GroupInfo.Portrait.Value, 96);
                        // An empty encoding returns without an error event.
                        if (stream.Length == 0)
                            return;

                        // The limit is 2048 * 100 = 204800 bytes of encoded JPEG.
                        if (stream.Length > 2048 * 100)
                        {
                            // Example: an encoding of 204801 bytes fails with the too-big message
                            // and error code 111; the stream is disposed again by the using block,
                            // which is harmless.
                            op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Portrait.MsgTooBig, 111));
                            stream.Dispose();
                            return;
                        }
                        // The group uri is URL-encoded in this query.
                        string url = group.GroupInfo.SetGroupPortraitHds + "?group-uri=" + HttpWebRequestHelper.UrlEncode(group.Uri.Raw);
                        myHttpWebRequest = ConnectionFactory.CreateHttpWebRequest(url, Owner, true, true);
                        myHttpWebRequest.ContentType = "image/jpeg";
                        using (Stream requestStream = myHttpWebRequest.GetRequestStream())
                        {
                            // GetBuffer returns the whole internal buffer, whose length can be
                            // larger than stream.Length.
                            byte[] bytes = stream.GetBuffer();
                            requestStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception err)
                    {
                        ClientLogger.WriteException(err);
                        op.FireImpsErrorInUiThread(new ImpsErrorEventArgs("更新群形象失败！"));
                    }
                }
                try
                {
                    using (HttpWebResponse myHttpWebResponse = ((HttpWebResponse)myHttpWebRequest.GetResponse()))
                    {
                        string result;
                        using (Stream stream = myHttpWebResponse.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(stream);
                            result = sr.ReadToEnd();
                            sr.Close();
                        }
                        // The upload response body is taken as the new portrait crc. The following
                        // download then saves the image under that value.
                        group.GroupInfo.PortraitCrc = result;
                        myHttpWebResponse.Close();
                    }
                    AsyncDownLoadGroupPortrait(group);

                }
                catch (WebException err)
                {
                    ClientLogger.WriteGeneral("上传群形象", err.ToString(), 20);
                    string msg = null;
                    HttpWebResponse resp = err.Response as HttpWebResponse;
                    if (resp != null)
                    {
                        // 400 and 415 get the bad-file message and 401 the expired-credential
                        // message; other statuses and exceptions without a response get the
                        // general failure text.
                        switch ((int)resp.StatusCode)
                        {
                            case 400:
                            case 415:
                                msg = "群形象文件有误，请检查文件格式是否正确！";
                                break;
                            case 401:
                                msg = StringTable.User.SsiCredentialExpired;
                                break;
                            default:
                                msg = "更新群形象失败！";
                                break;
                        }
                        resp.Close();
                    }
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = "更新群形象失败！";
                    }
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(msg));
                }
                catch (Exception err)
                {
                    op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Portrait.UploadFailed));
                    ClientLogger.WriteGeneral("上传群形象", err.ToString(), 20);
                }
            }
            catch (Exception err)
            {
                ClientLogger.WriteException(err);
            }
            finally
            {
                // The proposed portrait is cleared on every path, so a failed upload is not
                // retried with the same image.
                group.GroupInfo.Portrait.ProposedValue = null;
            }

        }


        /// <summary>
        /// Asks the server to dissolve a group; always returns true, with the outcome reported
        /// through op.
        /// </summary>
        public bool AsyncDeletePersonalGroup(PersonalGroup group, AsyncBizOperation op)
        {
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGDeleteGroup"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, group, delegate(XmlWriter writer, object context)
            {
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", (context as PersonalGroup).Uri.Raw);
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();
            sw.Dispose();
            req.FinalResponseReceived += finalResponseReceived_AsyncDeletePersonalGroup;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            return true;
        }

        private void finalResponseReceived_AsyncDeletePersonalGroup(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                // 409 reports that only the super manager may delete the group.
                switch (statusCode)
                {
                    case 404:
                        errorMsg = "您要删除的群不存在！";
                        break;
                    case 409:
                        errorMsg = "您不是超级管理员，没有权限删除该群！";
                        break;
                    default:
                        errorMsg = "删除群失败！";
                        break;
                }
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
                // Removal, the deleted-uri record, GroupRemoved and the shared cleanup happen only
                // after a successful reply.
                Owner.PersonalGroups.Remove(group);
                // Recording the uri stops the group-deleted notify that follows from being handled
                // again.
                _deletedGroups.Add(group.Uri.Raw);
                OnGroupRemoved(new PersonalGroupEventArgs(group));
                DoAfterDeleteGroup(group);
            }
        }

        /// <summary>
        /// Invites contacts to a group and writes the invitation to local history; an empty list,
        /// null group or null op returns before anything is sent.
        /// </summary>
        public void AsyncInviteFriends(List<Contact> inviteList, PersonalGroup group, AsyncBizOperation op)
        {
            if (inviteList == null || inviteList.Count <= 0) return;
            if (group == null) return;
            if (op == null) return;
            SipRequest req = Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("PGInviteJoinGroup"));
            op.ContextForBiz = group;
            req.Context = op;
            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, inviteList, delegate(XmlWriter writer, object context)
            {

                List<Contact> list = context as List<Contact>;
                writer.WriteStartElement("group");
                writer.WriteAttributeString("uri", group.Uri.Raw);
                writer.WriteAttributeString("inviter-nickname", Owner.Nickname);

                foreach (Contact contact in list)
                {
                    writer.WriteStartElement("user");
                    writer.WriteAttributeString("uri", contact.Uri.Raw);
                    writer.WriteAttributeString("nickname", contact.DisplayName);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

            });
            req.Message.Body = sw.ToString();
            sw.Dispose();

            req.FinalResponseReceived += finalResponseReceived_AsyncInviteFriends;
            req.WaitResponseTimeout += req_WaitResponseTimeout;
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            Owner.SendSipMessage(req);
            //插入某某邀请某某等等 内容
            IMessage msg = new InstantMessage();
            msg.Type = MessageType.InviteJoinGroup;
            // The history entry names the user as sender and each invited contact as a receiver,
            // with the group id in Extend.
            msg.Sender = new Player(Owner.Uri.Raw, Owner.Nickname, PlayerType.User);
            msg.Extend = group.Uri.Id;
            // The invite is written to local history as soon as it is sent, whatever reply comes
            // later.
            msg.Time = User.ServerTime;
            msg.ID = Guid.NewGuid().ToString();

            // Example: contacts A and B give the body 邀请A,B加入群！ once the trailing comma is
            // removed.
            StringBuilder sb = new StringBuilder();
            sb.Append("邀请");
            foreach (Contact c in inviteList)
            {
                msg.Receivers.Add(new Player(c.Uri.Raw, c.DisplayName, PlayerType.Contact));
                sb.Append(c.DisplayName);
                sb.Append(",");
            }
            // The trailing comma after the last name is removed. The early return for an empty
            // list means at least one name is always present.
            if (sb[sb.Length - 1].Equals(','))
            {
                sb.Remove(sb.Length - 1, 1);
            }
            sb.Append("加入群！");
            msg.Body = sb.ToString();
            Owner.HistoryManager.SaveMessage(msg);
        }

        /// <summary>
        /// An error names the group and its id in the message; success is passed on unchanged.
        /// </summary>
        private void finalResponseReceived_AsyncInviteFriends(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse resp = e.Response;
            AsyncBizOperation op = (AsyncBizOperation)resp.Request.Context;
            PersonalGroup group = op.ContextForBiz as PersonalGroup;
            if (!resp.IsOK)
            {
                LogHelper.LogReceivedSipMessage(resp);
                string errorMsg = string.Empty;
                int statusCode = resp.Message.StatusCode;
                errorMsg = string.Format("邀请飞信好友加入群{0}（{1}）发送失败，请检查网络连接！", group.GroupInfo.Name.Value, group.Uri.Id);
                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(errorMsg));
                return;
            }
            else
            {
                op.FireSuccessedInUiThread(EventArgs.Empty);
            }

        }

        #region OnReceiveMessage

        /// <summary>
        /// Handles notifies from the user's SIP connection and dispatches group notifies by their
        /// type.
        /// </summary>
        private void owner_SipNotifyReceived(object sender, SipRequestReceivedEventArgs e)
        {
            // Only PGGroup and PGPresence notifies are handled here. The action is chosen from the
            // type attribute of the body's first child element.
            if (e.Request.Message.Event == null || e.Request.Message.Event.Name == null)
                return;
            if (e.Request.Message.Event.Value == "PGGroup" || e.Request.Message.Event.Value == "PGPresence")
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The body must be XML; the root's first child carries the type and the data, and
                // each handler reads from that node.
                xmlDoc.LoadXml(e.Request.Message.Body.Trim());
                XmlNode node = xmlDoc.DocumentElement.ChildNodes[0];
                // A notify type not listed here is ignored.
                switch (node.Attributes["type"].Value)
                {
                    case "PGInviteJoinGroup":
                        DoReceiveInviteJoinGroup(node);
                        break;
                    // Both type spellings lead to the same invite handling.
                    case "InviteJoinGroup":
                        DoReceiveInviteJoinGroup(node);
                        break;
                    case "ExitGroup":
                        DoReceiveMemberExitedNotify(node);
                        break;
                    case "ApproveResult":
                        DoReceiveApproveResultNotify(node);
                        break;
                    case "GroupDeleted":
                        DoReceiveGroupDeletedNotify(node);
                        break;
                    case "DeleteMember":
                        DoReceiveGroupMemberDeletedNotify(node);
                        break;
                    case "ApplyGroup":
                        DoReceiveApplyJoinGroupNotify(node);
                        break;
                    case "JoinGroup":
                        DoReceiveMemberJoinedNotify(node);
                        break;
                    case "MemberDestroyed":
                        DoReceiveMemberDestroyedNotify(node);
                        break;
                    case "PresenceChanged":
                        DoReceivePresenceChanged(node);
                        break;
                    case "PermissionChanged":
                        DoReceiveMemberIdentifyChanged(node);
                        break;
                    case "PGGetGroupInfo":
                        DoReceivePGGetGroupInfoNotify(node);
                        break;
                    case "PGPresence":
                        DoReceivePGSubscriptionNotify(node);
                        break;
                    default:
                        break;
                }
            }
        }

        //退出群的通知信息
        private void DoReceiveMemberExitedNotify(XmlNode node)
        {
            // The data sits on the notify node's first child; an unknown group or member ends the
            // handler without updating the version or saving.
            string groupUri = node.FirstChild.Attributes["uri"].Value;
            string memberUri = node.FirstChild.Attributes["exit-member-uri"].Value;
            string mainVersion = node.FirstChild.Attributes["member-list-major-version"].Value;
            PersonalGroup group = Owner.PersonalGroups[groupUri];
            if (group == null)
                return;
            PersonalGroupMember member = group.Members[memberUri];
            if (member == null)
                return;
            group.Members.Remove(member);
            OnMemberExited(new PersonalGroupMemberEventArgs(member));
            // The version is set after removal and before saving, so the cache matches the new
            // list.
            group.Members.MainVersion = mainVersion;
            //执行持久化时更新版本
            SavePersonalGroupsToLocal();
        }

        /// <summary>
        /// Handles the answer to this user's own application; the approver's nickname and the
        /// optional note go into ReplyResult.
        /// </summary>
        private void DoReceiveApproveResultNotify(XmlNode node)
        {
            XmlNode authorizeNode = node.SelectSingleNode("//authorize");
            string groupUri = authorizeNode.Attributes["group-uri"].Value;
            int actResult = int.Parse(authorizeNode.Attributes["approve-result"].Value);
            string approveNick = authorizeNode.Attributes["approver-nickname"].Value;
            string approveUri = authorizeNode.Attributes["approver-uri"].Value;
            string applyNick = authorizeNode.Attributes["applicant-nickname"].Value;
            string applyUri = authorizeNode.Attributes["applicant-uri"].Value;
            string approveAdvice = "";
            if (authorizeNode.Attributes["approve-note"] != null)
            {
                approveAdvice = authorizeNode.Attributes["approve-note"].Value;
            }
            PersonalGroup group = Owner.PersonalGroups[groupUri];
            if (group == null)
                return;

            // An approved user becomes a Member and gets group info, a presence update and a
            // conversation. Any other result marks the user as rejected.
            if (actResult == 1)//1：同意  2：拒绝
            {
                group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(UserIdentity.Member);
                AsyncGetGroupInfo(group, new AsyncBizOperation());
                // An approval publishes presence to all groups in the list, not only this one.
                AsyncSetAllGroupPresence(new AsyncBizOperation());
                AsyncStartGroupConversation(group);
            }
            else
            {
                group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(UserIdentity.Rejct);
            }
            OnReplyResult(new PersonalGroupReplyResultEventArgs(group, approveAdvice, approveNick));
        }

        //群解散后通知
        private void DoReceiveGroupDeletedNotify(XmlNode node)
        {
            // Handles a dissolve notice; groups recorded in _deletedGroups are ignored.
            XmlNode groupNode = node.SelectSingleNode("//group");
            string groupUri = groupNode.Attributes["uri"].Value;
            // Groups this client deleted itself are skipped, so their later server notice does not
            // raise GroupDeleted a second time.
            if (_deletedGroups != null && _deletedGroups.Contains(groupUri))
                return;

            PersonalGroup group = Owner.PersonalGroups[groupUri];
            // An unknown group gets a temporary object only to carry its name in the event. It is
            // not added to the list.
            if (group == null)
            {
                group = new PersonalGroup(Owner, groupUri);
                if (groupNode.Attributes["name"] != null)
                {
                    group.GroupInfo.Name = new ProposedData<string>(groupNode.Attributes["name"].Value);
                }
            }
            else
            {
                // A known group is removed and cleaned up before GroupDeleted is raised, so
                // handlers no longer find it in the list.
                Owner.PersonalGroups.Remove(group);
                DoAfterDeleteGroup(group);
            }
            OnGroupDeleted(new PersonalGroupEventArgs(group));
        }

        //群联系人删除
        private void DoReceiveGroupMemberDeletedNotify(XmlNode node)
        {
            // Handles a member-removal notice; the admin uri, admin name and major version
            // attributes are read before any check.
            XmlNode deleteNode = node.SelectSingleNode("//member");

            string groupUri = deleteNode.Attributes["group-uri"].Value;
            string memberUri = deleteNode.Attributes["uri"].Value;
            string optionTemp = deleteNode.Attributes["admin-uri"].Value;
            string nickTemp = deleteNode.Attributes["admin-name"].Value;
            string mainVersion = deleteNode.Attributes["member-list-major-version"].Value;
            PersonalGroup group = Owner.PersonalGroups[groupUri];
            // If the group is not held locally, only the removal of this user is reported, and
            // nothing else happens.
            if (group == null)
            {
                if (memberUri == Owner.Uri.Raw)
                {
                    group = new PersonalGroup(Owner, groupUri);
                    if (deleteNode.Attributes["group-name"] != null)
                    {
                        group.GroupInfo.Name = new ProposedData<string>(deleteNode.Attributes["group-name"].Value);
                    }
                    OnMeBeDeleted(new PersonalGroupEventArgs(group));
                }
                return;
            }
            // The major version is updated before the branch, so the later save records it in both
            // cases.
            group.Members.MainVersion = mainVersion;
            if (memberUri == Owner.Uri.Raw)
            {
                // When the user is the one removed, MeBeDeleted is raised before the cleanup that
                // unsubscribes, closes the conversation and saves.
                Owner.PersonalGroups.Remove(group);
                OnMeBeDeleted(new PersonalGroupEventArgs(group));
                DoAfterDeleteGroup(group);
            }
            else
            {
                PersonalGroupMember member = group.Members[memberUri];

                if (member == null)
                    return;

                group.Members.Remove(member);
                // The admin's name from the notice is passed to MemberDeleted.
                OnMemberDeleted(new GroupMemberDeletedEventArgs(nickTemp, member));
                SavePersonalGroupsToLocal();
            }
        }

        //群申请加入通知
        private void DoReceiveApplyJoinGroupNotify(XmlNode node)
        {
            // Reports another user's application to a group held locally, which can be answered
            // with AsyncHandleGroupJoin; applications for groups not in the list are dropped.
            XmlNode appNode = node.SelectSingleNode("//group");
            string groupUri = appNode.Attributes["uri"].Value;
            appNode = appNode.SelectSingleNode("user");
            string memberUri = appNode.Attributes["uri"].Value;
            string nicknameMember = appNode.Attributes["nickname"].Value;
            string note = "";
            if (appNode.Attributes["note"] != null)
            {
                note = appNode.Attributes["note"].Value;
            }
            PersonalGroup group = Owner.PersonalGroups[groupUri];
            if (group == null)
                return;
            OnApplyJoinGroup(new ApplyJoinGroupEventArgs(memberUri, nicknameMember, note, group));
        }

        /// <summary>
        /// Adds or updates the group for a join notice about this user. A new group gets its
        /// personal info requested and its versions cleared, so the info request returns
        /// everything.
        /// </summary>
        private void DoReceiveMeJoinedNotify(string groupUri, string groupName, UserIdentity indentity)
        {
            PersonalGroup group = Owner.PersonalGroups[groupUri];
            AsyncBizOperation opGr = new AsyncBizOperation();
            // need records whether the group was created here.
            bool need = true;
            if (group == null)
            {
                group = new PersonalGroup(Owner, groupUri);
                group.GroupInfo.Name = new ProposedData<string>(groupName);
                this.AsyncGetPersonalInfo(group, opGr);
                group.AttributeVersion = string.Empty;
                group.GroupInfo.PortraitCrc = string.Empty;
                Owner.PersonalGroups.Add(group);
                OnGroupAdded(new PersonalGroupEventArgs(group));
            }
            else
            {
                need = false;
            }
            group.UserInfo.GroupUserIdentity = new ProposedData<UserIdentity>(indentity);
            AsyncGetGroupInfo(group, opGr);
            // Only real member roles open a conversation and publish presence. WaitingApprove only
            // raises WebJoinGroup.
            if (indentity == UserIdentity.Member || indentity == UserIdentity.SuperManager || indentity == UserIdentity.Manager)
            {
                AsyncStartGroupConversation(group);
                AsyncSetPresence(group, new AsyncBizOperation());
                OnReplyResult(new PersonalGroupReplyResultEventArgs(group, "", "System", false));
            }
            else if (indentity == UserIdentity.WaitingApprove)
            {
                OnWebJoinGroup(new PersonalGroupEventArgs(group));
            }
            // The cache is saved whatever the role.
            SavePersonalGroupsToLocal();
            // This waits one second before subscribing, as in the apply path. A group that was
            // already known is not subscribed again.
            Thread.Sleep(1000);
            if (need)
                this.AsyncSubscribeGroup(group, opGr, false);

        }

        //群联系人加入通知
        private void DoReceiveMemberJoinedNotify(XmlNode node)
        {
            XmlNode appNode = node.SelectSingleNode("//group");
            string groupUri = appNode.Attributes["uri"].Value;
            string memberUri = appNode.Attributes["member-uri"].Value;
            string nickNameMember = appNode.Attributes["member-nickname"].Value;
            string mainVersion = appNode.Attributes["member-list-major-version"].Value;
            string groupName = "";
            if (appNode.Attributes["name"] != null)
            {
                groupName = appNode.Attributes["name"].Value;
            }
           // A notice without identity counts as Member.
           UserIdentity identity = UserIdentity.Member;

           if (appNode.Attributes["identity"] != null)
           {
               identity = (UserIdentity)Convert.ToInt32(appNode.Attributes["identity"].Value);
           }
            // A join notice about this user goes down a separate path that creates the group.
            // Notices about others only update member lists.
            if (Owner.Uri.Raw == memberUri)
            {
                DoReceiveMeJoinedNotify(groupUri, groupName, identity);
                return;
            }

            // Applicants who are still pending or were rejected are not shown as members.
            if (identity == UserIdentity.WaitingApprove || identity == UserIdentity.Rejct)
                return;

            PersonalGroup group = Owner.PersonalGroups[groupUri];
            if (group == null)
                return;
            // A duplicate join notice for a known member is ignored.
            if (group.Members[memberUri] != null)
                return;
            PersonalGroupMember member = new PersonalGroupMember(Owner, memberUri, group);
            // ComputeGroupNickName is called after both nicknames are set, as
            // LoadMemberInfoFromXmlNode does.
            member.GroupMemeberInfo.IicNickName = nickNameMember;
            member.GroupMemeberInfo.GroupInnerNickName = new ProposedData<string>(string.Empty);
            member.GroupMemeberInfo.GroupUserIdentity = new ProposedData<UserIdentity>(identity);
            member.GroupMemeberInfo.ComputeGroupNickName();
            group.Members.MainVersion = mainVersion;
            group.Members.Add(member);
            OnMemberJoined(new PersonalGroupMemberEventArgs(member));
            SavePersonalGroupsToLocal();
        }

        //群解散邀请
        private void DoReceiveMemberDestroyedNotify(XmlNode node)
        {
            XmlNode groupNode = node.SelectSingleNode("//group");
            // XmlHelper.ReadXmlAttributeString reads the four text attributes; the two times are
            // read directly below.
            string groupUri = XmlHelper.ReadXmlAttributeString(groupNode, "uri");
            string memberUri = XmlHelper.ReadXmlAttributeString(groupNode, "member-uri");
            string reason = XmlHelper.ReadXmlAttributeString(groupNode, "reason");
            string nickname = XmlHelper.ReadXmlAttributeString(groupNode, "nickname");

            // Both times default to the local clock when the attributes are missing or unreadable.
            DateTime beginTime = DateTime.Now;
            DateTime destroyTime = DateTime.Now;
            try
            {
                // A missing begin-time throws inside the try, which skips the destroy-time read
                // too, so both stay at Now. A present value that TryParse cannot read sets that
                // time to DateTime.MinValue.
                DateTime.TryParse(groupNode.Attributes["begin-time"].Value, out beginTime);
                DateTime.TryParse(groupNode.Attributes["destroy-time"].Value, out destroyTime);
            }
            catch
            {
            }

            PersonalGroup group = Owner.PersonalGroups[groupUri];
            if (group == null)
            {
                return;
            }
            PersonalGroupMember member = group.Members[memberUri];
            // A member not in the loaded list gets a temporary object so the event can name it; it
            // is not added to the list.
            if (member == null)
            {
                member = new PersonalGroupMember(Owner, memberUri, group);
                if (groupNode.Attributes["nickname"] != null)
                {
                    member.DisplayName = groupNode.Attributes["nickname"].Value;
                }
                if (groupNode.Attributes["identity"] != null)
                {
                    member.GroupMemeberInfo.GroupUserIdentity = new ProposedData<UserIdentity>((UserIdentity)Convert.ToInt32(groupNode.Attributes["identity"].Value));
                }
            }
            // Only a departing SuperManager is taken off the member list. Other members stay when
            // the group is being dissolved.
            if ((UserIdentity)member.GroupMemeberInfo.GroupUserIdentity == UserIdentity.SuperManager)
            {
                group.Members.Remove(member);
            }
            //解散群时不会把群的成员清除。
            group.GroupInfo.DestroyTime = new ProposedData<DateTime?>(destroyTime);

            OnMemberDestroyed(new MemberDestroyedEventArgs(member, groupUri, memberUri, beginTime, destroyTime, reason, nickname));
            SavePersonalGroupsToLocal();
        }

        //群属性获取通知
        private void DoReceivePGGetGroupInfoNotify(XmlNode node)
        {
            // Uses the same parsing as the group-info reply.
            XmlNode groupsNode = node.SelectSingleNode("//groups");
            if (groupsNode != null)
            {
                LoadGroupsInfoFromXmlNode(groupsNode);
            }
        }

        private void DoReceivePGSubscriptionNotify(XmlNode node)
        {
            // The cache is saved even when the notify has no groups element.
            XmlNode groupsNode = node.SelectSingleNode("//groups");
            if (groupsNode != null)
            {
                LoadSubscribeFromXmlNode(groupsNode);
            }
            SavePersonalGroupsToLocal();
        }

        //群状态变化
        private void DoReceivePresenceChanged(XmlNode node)
        {
            // The cache is saved after the presence changes are applied, whether or not anything
            // changed.
            if (node != null)
            {
                LoadGroupsPresenceChangedXmlNode(node);
            }
            SavePersonalGroupsToLocal();
        }

        //群身份变化
        private void DoReceiveMemberIdentifyChanged(XmlNode node)
        {
            // The save runs after the role changes, so the cache keeps the new identities.
            if (node != null)
            {
                LoadMemberIdentifyChangedXmlNode(node);
            }
            SavePersonalGroupsToLocal();
        }

        //群邀请通知
        private void DoReceiveInviteJoinGroup(XmlNode node)
        {
            // Handles an invitation to join a group; the inviter's uri and nickname and the group
            // uri come from the node's first child.
            if (node == null)
                return;
            string cUri = node.FirstChild.Attributes["inviter-uri"].Value;
            string cNick = node.FirstChild.Attributes["inviter-nickname"].Value;
            // The inviter is looked up or created in the contact list. Invites from blocked
            // contacts are dropped silently.
            Contact contact = Owner.ContactList.FindOrCreateContact(cUri, null);
            if (contact.IsBlocked)
                return;
            if (contact.Type == Imps.Common.ContactType.Stranger)
            {
                // Only strangers take the nickname from the invite; other contacts keep their own
                // display name.
                contact.DisplayName = cNick;
            }
            string groupUri = node.FirstChild.Attributes["group-uri"].Value;
            if (string.IsNullOrEmpty(groupUri))
                return;
            PersonalGroup group = Owner.PersonalGroups[groupUri];
            // An invite to an unknown group builds a temporary object from the invite's group-*
            // attributes. It is not added to the list until the invite is accepted.
            if (group == null)
            {
                group = new PersonalGroup(Owner, groupUri);
                LoadInviteGroupInfoFromXmlNode(group, node.FirstChild, false);
            }
            // InviteJoinGroup is raised before the history entry is written, and the history write
            // is skipped when there is no history manager.
            OnInviteJoinGroup(new InviteJoinGroupEventArgs(contact, group));
            IMessage msg = new InstantMessage();
            msg.ID = Guid.NewGuid().ToString();
            msg.Sender = new Player(cUri, cNick, PlayerType.Contact);
            msg.Receivers.Add(new Player(Owner.Uri.Raw, Owner.Nickname, PlayerType.User));
            msg.Time = User.ServerTime;
            msg.Type = MessageType.InviteJoinGroup;
            msg.Body = "邀请加入群！";
            msg.Extend = group.Uri.Id;
            if (Owner.HistoryManager != null)
                Owner.HistoryManager.SaveMessage(msg);
        }
        #endregion
        #region EventSection
        /// <summary>
        /// 群联系人退出时触发,单群联系人和多个群联系人退出均会触发
        /// </summary>
        public event EventHandler<PersonalGroupMemberEventArgs> MemberExited;
        /// <summary>
        /// 群成员加入时触发
        /// </summary>
        public event EventHandler<PersonalGroupMemberEventArgs> MemberJoined;
        /// <summary>
        /// 群联系人属性改变时触发
        /// </summary>
        public event EventHandler<GroupMembersInfoChangedEventArgs> MembersInfoChanged;
        /// <summary>
        /// 群申请返回时触发
        /// </summary>
        public event EventHandler<PersonalGroupReplyResultEventArgs> ReplyResult;
        /// <summary>
        /// 群被删除时触发
        /// </summary>
        public event EventHandler<PersonalGroupEventArgs> GroupDeleted;

        /// <summary>
        /// Raised when the user's own action takes a group out of the list: leaving, dissolving or
        /// withdrawing an application.
        /// </summary>
        public event EventHandler<PersonalGroupEventArgs> GroupRemoved;
        /// <summary>
        /// Raised when a group is added by creation, by an application reply or by a join notice
        /// about this user.
        /// </summary>
        public event EventHandler<PersonalGroupEventArgs> GroupAdded;
        /// <summary>
        /// 群联系人被删除时触发
        /// </summary>
        public event EventHandler<GroupMemberDeletedEventArgs> MemberDeleted;

        /// <summary>
        /// 收到群申请加入请求
        /// </summary>
        public event EventHandler<ApplyJoinGroupEventArgs> ApplyJoinGroup;
        /// <summary>
        /// 收到群解散邀请
        /// </summary>
        public event EventHandler<MemberDestroyedEventArgs> MemberDestroyed;
        /// <summary>
        /// 群属性改变事件
        /// </summary>
        public event EventHandler<PersonalGroupEventArgs> GroupInfoChanged;
        /// <summary>
        /// 被群踢出事件
        /// </summary>
        public event EventHandler<PersonalGroupEventArgs> MeBeDeleted;
        /// <summary>
        /// 群联系人权限被修改后触发
        /// </summary>
        public event EventHandler<GroupMemberIdentifyEventArgs> MeIdentityChanged;
        /// <summary>
        /// 被邀请加入群
        /// </summary>
        public event EventHandler<InviteJoinGroupEventArgs> InviteJoinGroup;

        /// <summary>
        /// 免申请加入群事件（抢先加入）
        /// </summary>
        public event EventHandler<PersonalGroupEventArgs> WebJoinGroup;
        #endregion


        /// <summary>
        /// Each On method here checks for subscribers and then dispatches through
        /// FuncDispatcher.InvokeEventHandlerInUiThread, so handlers run on the UI thread with this
        /// manager as sender.
        /// </summary>
        internal void OnMemberExited(PersonalGroupMemberEventArgs e)
        {
            if (MemberExited != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MemberExited, e);
            }
        }
        internal void OnMemberJoined(PersonalGroupMemberEventArgs e)
        {
            if (MemberJoined != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MemberJoined, e);
            }
        }
        /// <summary>
        /// ReplyResult comes from approval notices, an application joined at once, and a join
        /// notice with a member role.
        /// </summary>
        internal void OnReplyResult(PersonalGroupReplyResultEventArgs e)
        {
            if (ReplyResult != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ReplyResult, e);
            }
        }
        /// <summary>
        /// GroupDeleted is raised for dissolve notices; a dissolve started by this user raises
        /// GroupRemoved instead.
        /// </summary>
        internal void OnGroupDeleted(PersonalGroupEventArgs e)
        {
            if (GroupDeleted != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, GroupDeleted, e);
            }
        }
        internal void OnMemberDeleted(GroupMemberDeletedEventArgs e)
        {
            if (MemberDeleted != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MemberDeleted, e);
            }
        }
        internal void OnApplyJoinGroup(ApplyJoinGroupEventArgs e)
        {
            if (ApplyJoinGroup != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, ApplyJoinGroup, e);
            }

        }
        internal void OnGroupRemoved(PersonalGroupEventArgs e)
        {
            if (GroupRemoved != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, GroupRemoved, e);
            }
        }

        /// <summary>
        /// GroupAdded is raised after the group is in the list.
        /// </summary>
        internal void OnGroupAdded(PersonalGroupEventArgs e)
        {
            if (GroupAdded != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, GroupAdded, e);
            }
        }
        internal void OnMemberDestroyed(MemberDestroyedEventArgs e)
        {
            if (MemberDestroyed != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MemberDestroyed, e);
            }
        }
        /// <summary>
        /// MembersInfoChanged always receives a list, even for one member.
        /// </summary>
        internal void OnMembersInfoChanged(GroupMembersInfoChangedEventArgs e)
        {
            if (MembersInfoChanged != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MembersInfoChanged, e);
            }
        }
        /// <summary>
        /// GroupInfoChanged can be raised from a pool thread, such as the portrait download, and is
        /// marshalled to the UI thread here.
        /// </summary>
        internal void OnGroupInfoChanged(PersonalGroupEventArgs e)
        {
            if (GroupInfoChanged != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, GroupInfoChanged, e);
            }
        }
        /// <summary>
        /// MeBeDeleted can carry a temporary group that was not in the list.
        /// </summary>
        internal void OnMeBeDeleted(PersonalGroupEventArgs e)
        {
            if (MeBeDeleted != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MeBeDeleted, e);
            }
        }
        internal void OnMeIdentityChanged(GroupMemberIdentifyEventArgs e)
        {
            if (MeIdentityChanged != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, MeIdentityChanged, e);
            }
        }

        /// <summary>
        /// The group in the event may be a temporary object built from the invite's attributes.
        /// </summary>
        internal void OnInviteJoinGroup(InviteJoinGroupEventArgs e)
        {
            if (InviteJoinGroup != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, InviteJoinGroup, e);
            }
        }
        /// <summary>
        /// WebJoinGroup is raised only for a WaitingApprove join notice about this user.
        /// </summary>
        internal void OnWebJoinGroup(PersonalGroupEventArgs e)
        {
            if (WebJoinGroup != null)
            {
                FuncDispatcher.InvokeEventHandlerInUiThread(this, WebJoinGroup, e);
            }

        }
    }
}
