/*
 * Wraps the current user's contact list, which is held by the TalraTor framework. It exposes
 * groups, the contacts of one group, a flattened list of all contacts, and lookups by mobile
 * number or SID. Groups are enumerated under the Groups SyncRoot lock and copied into new lists,
 * so callers get snapshots rather than live collections. Every listing skips groups with Id -1 and
 * contacts that are ChatFriend instances. The constructor also creates the SMS and IM batch
 * senders and passes itself to them, so they can resolve recipients through this class.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using Imps.Client.Pc;


namespace SolleRel.TalraTor.Contact
{
    /// <summary>
    /// 通讯录
    /// </summary>
    public class ContactBase
    {
        /// <summary>
        /// Framework window whose AccountManager.CurrentUser supplies every contact and group read
        /// here.
        /// </summary>
        TalraTor _frameworkWnd;

        private SendMultiSMSControl _sendSMS;
        /// <summary>
        /// 短信发送控制
        /// </summary>
        public SendMultiSMSControl SendSMS
        {
            get { return _sendSMS; }
        }

        private SendMultiIMControl _sendIM;

        /// <summary>
        /// 获取即时消息发送控制
        /// </summary>
        public SendMultiIMControl SendIM
        {
            get { return _sendIM; }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="framework"></param>
        public ContactBase(TalraTor framework)
        {
            _frameworkWnd = framework;
            // Both senders receive this instance; the SMS sender calls back into getAllContactList
            // whenever it resolves recipients.
            _sendSMS = new SendMultiSMSControl(framework, this);
            _sendIM = new SendMultiIMControl(framework,this);
        }

        /// <summary>
        /// 获取分组列表
        /// </summary>
        /// <returns></returns>
        public List<Imps.Client.Core.ContactGroup> getContactGroup()
        {
            List<Imps.Client.Core.ContactGroup> list = new List<Imps.Client.Core.ContactGroup>();
            // Holding the Groups SyncRoot stops the collection from changing during enumeration.
            // The result is a copy, so the caller uses it after the lock is released.
            lock (_frameworkWnd.AccountManager.CurrentUser.ContactList.Groups.SyncRoot)
            {
                list.Clear();
                foreach (Imps.Client.Core.ContactGroup group in _frameworkWnd.AccountManager.CurrentUser.ContactList.Groups)
                {
                    // A group with Id -1 is excluded here and in every other listing in this
                    // class, so such a group never reaches callers.
                    if (group.Id != -1)
                    {
                        list.Add(group);
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// 获取当前登录用户联系人信息
        /// </summary>
        /// <returns></returns>
        public Imps.Client.Core.Contact getMyself() 
        {
            // Looks up the logged-in user by their own raw URI. FindOrCreateContact is given a
            // fresh AsyncBizOperation that nothing here subscribes to.
            return _frameworkWnd.AccountManager.CurrentUser.ContactList.FindOrCreateContact(_frameworkWnd.AccountManager.CurrentUser.Uri.Raw, new Imps.Client.Core.AsyncBizOperation());
        }

        /// <summary>
        /// 获取指定分组的联系人
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public List<Imps.Client.Core.Contact> getContactList(Imps.Client.Core.ContactGroup group)
        {
            List<Imps.Client.Core.Contact> list = new List<Imps.Client.Core.Contact>();
            // A null group or a group with Id -1 yields an empty list rather than null, which
            // matches the filter in getContactGroup.
            if (group == null || group.Id == -1)
            {
                return list;
            }
            // Locks the whole Groups SyncRoot rather than the group's own collection, so this
            // method shares one lock with the other listing methods.
            lock (_frameworkWnd.AccountManager.CurrentUser.ContactList.Groups.SyncRoot)
            {
                foreach (Imps.Client.Core.Contact ct in group.Contacts.ListContacts)
                {
                    // ChatFriend contacts are left out, so only regular contacts are returned.
                    if (!(ct is Imps.Client.Core.ChatFriend))
                    {
                        list.Add(ct);
                    }
                }
            }
            return list;  
        }
        /// <summary>
        /// 获取所有通讯录
        /// </summary>
        /// <returns></returns>
        public List<Imps.Client.Core.Contact> getAllContactList()
        {
            List<Imps.Client.Core.Contact> list = new List<Imps.Client.Core.Contact>();
            // The current user is always placed at index 0, ahead of every group member, so
            // lookups over this list match the user before any group contact.
            list.Add(this.getMyself());
            lock (_frameworkWnd.AccountManager.CurrentUser.ContactList.Groups.SyncRoot)
            {
                foreach (Imps.Client.Core.ContactGroup group in _frameworkWnd.AccountManager.CurrentUser.ContactList.Groups)
                {
                    if (group.Id != -1)
                    {
                        foreach (Imps.Client.Core.Contact ct in group.Contacts.ListContacts)
                        {
                            if (!(ct is Imps.Client.Core.ChatFriend))
                            {
                                list.Add(ct);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public Imps.Client.Core.Contact findContact(string sid)
        {
            // Length alone decides the lookup. An 11-character string such as "13800000000" is
            // matched against mobile numbers, and anything else, such as a 9-digit SID, against
            // Uri.Id. A null sid throws here.
            if (sid.Length == 11)
            {
                return findContactByMobileNo(sid);
            }
            else
            {
                return findContactBySID(sid);
            }
        }

        /// <summary>
        /// 根据Sid查找
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public Imps.Client.Core.Contact findContactBySID(string sid)
        {
            // Rebuilds the full list on every call, so each lookup is a linear scan that takes the
            // Groups lock once. The first match wins, and null means no contact matched.
            List<Imps.Client.Core.Contact> list = getAllContactList();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Uri.Id == sid)
                {
                    return list[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 根据手机号码查找
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public Imps.Client.Core.Contact findContactByMobileNo(string mobile)
        {
            // Same linear scan over a fresh snapshot, comparing PersonalInfo.MobileNo by exact
            // string equality. Returns null when no contact matches.
            List<Imps.Client.Core.Contact> list = getAllContactList();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].PersonalInfo.MobileNo == mobile)
                {
                    return list[i];
                }
            }
            return null;
        }

    }
}
