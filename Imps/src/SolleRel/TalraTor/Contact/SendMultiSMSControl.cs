/*
 * Queues SMS messages to chosen contacts and sends them one at a time through
 * SMSManager.AsyncSendSMS. SendSMS resolves each id to an index in a snapshot taken from
 * ContactBase.getAllContactList: 11 characters are treated as a mobile number, anything else as a
 * SID. Unknown ids are reported through the framework's doSDK_Error, and the matches go to
 * sendSMS_Base to be queued. One AsyncBizOperation is reused for every send, and both its success
 * and error events call SendNext, so each finished send, good or bad, dequeues the next. The
 * sending flag stops a second chain from starting while one runs, and an empty queue ends the
 * chain with a completion notice.
 */
using System;
using System.Collections.Generic;
using Imps.Client.Pc;
using Imps.Client.Core;
using Imps.Client.Utils;
using Imps.Common;

namespace SolleRel.TalraTor.Contact
{
    /// <summary>
    /// 批量发送
    /// </summary>
    public class SendMultiSMSControl
    {
        private TalraTor _frameworkWin;
        /// <summary>
        /// Shared by every queued send. Its handlers advance the queue, so at most one send from
        /// this queue is outstanding at a time.
        /// </summary>
        private AsyncBizOperation op;

        /// <summary>
        /// A FIFO queue despite the name: items are sent in the order they were enqueued.
        /// </summary>
        private Queue<SendSMSItem> _stackSMSItems;
        /// <summary>
        /// True from StartSend until SendNext finds the queue empty. Items added while it is true
        /// are picked up by the running chain instead of starting another.
        /// </summary>
        private bool sending;
        private SendSMSItem _currentSendingItem;


        /// <summary>
        /// Lookup target for the find methods. Replaced on each SendSMS call, and filled lazily by
        /// getMobileNo while still null.
        /// </summary>
        private List<Imps.Client.Core.Contact> _listContacts = null;
        private ContactBase _contactBase;

        /// <summary>
        /// 初始化
        /// </summary>
        public SendMultiSMSControl(TalraTor framework,ContactBase contactBase)
        {
            _frameworkWin = framework;
            _contactBase = contactBase;

            // op is always null at this point in the constructor, so the two handlers are attached
            // here exactly once.
            if (op == null)
            {
                op = new AsyncBizOperation();
                op.Successed += new EventHandler(op_Successed);
                op.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
            }
            _stackSMSItems = new Queue<SendSMSItem>();
           

        }

        public string getUserList()
        {
            if (_frameworkWin == null)
            {
                return string.Empty;
            }
            lock (_frameworkWin.AccountManager.CurrentUser.ContactList.Groups.SyncRoot)
            {
                foreach (ContactGroup group in _frameworkWin.AccountManager.CurrentUser.ContactList.Groups)
                {
                    if (group.Id != -1)
                    {
                        System.Windows.Forms.TreeNode node = new System.Windows.Forms.TreeNode(group.Name);
                        node.Name = group.Id.ToString(); 
                        node.Checked = true;
                        node.Tag = group;
                        foreach (Imps.Client.Core.Contact ct in group.Contacts.ListContacts)
                        {
                            if (!(ct is ChatFriend))
                            {
                                System.Windows.Forms.TreeNode node1 = new System.Windows.Forms.TreeNode(ct.DisplayName);
                                node1.Name = ct.Uri.Raw;
                                node1.Checked = true;
                                node1.Tag = ct;
                                node.Nodes.Add(node1);
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        public User CurrentUser
        {
            get
            {
                return _frameworkWin.AccountManager.CurrentUser;
            }
        }

        private void op_Successed(object sender, EventArgs e)
        {
            SendNext();
        }

        /// <summary>
        /// An error is neither retried nor reported here. The failed item is dropped and the next
        /// one is sent.
        /// </summary>
        void op_ImpsError(object sender, Imps.Client.Core.ImpsErrorEventArgs e)
        {
            SendNext();
        }

        private void StartSend()
        {
            sending = true;
            SendNext();
        }

        /// <summary>
        /// 下一条短信
        /// </summary>
        private void SendNext()
        {
            if (_stackSMSItems.Count > 0)
            {
                _currentSendingItem = _stackSMSItems.Dequeue();
                // Sends to the contact's raw URI. The result arrives through op's events, which
                // call back into this method.
                SMSManager.AsyncSendSMS(CurrentUser, _currentSendingItem.Contact.Uri.Raw, _currentSendingItem.Content, op);
            }
            else
            {
                sending = false;
                // Completion is reported through the same doSDK_Error channel used for failures,
                // with ErrorType.SendSMS.
                _frameworkWin.doSDK_Error(this, SolleRel.TalraTor.Event.ErrorType.SendSMS, "短信发送完毕！");
            }
        }

        /// <summary>
        /// Wraps a single id in a list so it goes through the same resolution and queueing as a
        /// batch.
        /// </summary>
        public int SendSMS(string id, string msg)
        {
            List<string> _selectedContacts = new List<string>();
            _selectedContacts.Add(id);
            return SendSMS(_selectedContacts, msg);
        }

        /// <summary>
        /// 发送批量短信
        /// </summary>
        /// <param name="list"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int SendSMS(List<string> list, string msg)
        {
            // -1 signals that no ids were given.
            if (list == null || list.Count == 0)
            {
                return -1;
            }

            // Refreshes the snapshot so the indexes returned by the find methods point into
            // _listContacts for this call.
            _listContacts = _contactBase.getAllContactList();
            int id = 0;

            #region
            if (_listContacts == null || _listContacts.Count == 0)
            {
                return -1;
            }
 
            List<Imps.Client.Core.Contact> _selectedContacts = new List<Imps.Client.Core.Contact>();
            for (int i = 0; i < list.Count; i++)
            {
                // For example, "13800000000" has 11 characters and is searched as a mobile number,
                // while "123456789" is searched as a SID. An unmatched id is reported but does not
                // stop the batch.
                if (list[i].Length == 11)
                {
                    id = findContactByMobileNo(list[i]);
                }
                else
                {
                    id = findContactBySID(list[i]);
                }
                if (id >= 0)
                {
                    _selectedContacts.Add(_listContacts[id]);
                }
                else
                {
                    _frameworkWin.doSDK_Error(this, SolleRel.TalraTor.Event.ErrorType.SendSMS, "没有找到该用户："+list[i]);
                }
                
            }
            // Returns 0 when no id matched, and otherwise 1 from sendSMS_Base.
            return sendSMS_Base(ref _selectedContacts, ref msg);
            #endregion

        }

        private int sendSMS_Base(ref List<Imps.Client.Core.Contact> selectedContacts,ref string msg)
        {
            // An empty selection returns 0 without touching the queue.
            if (selectedContacts.Count == 0)
            {
                return 0;
            }
            if (op == null)
            {
                op = new AsyncBizOperation();
                op.Successed += new EventHandler(op_Successed);
                op.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
            }
            foreach (Imps.Client.Core.Contact contact in selectedContacts)
            {
                // Only contacts with EnableSMS set, plus the user's own URI, are queued. Other
                // contacts are skipped silently, yet the method still returns 1.
                if (contact.Uri.Raw == CurrentUser.Uri.Raw || contact.EnableSMS)
                {
                    SendSMSItem item = new SendSMSItem(contact, msg);
                    _stackSMSItems.Enqueue(item);
                }
            }
            // If a chain is already running, the new items simply join its queue.
            if (_stackSMSItems.Count > 0 && !sending)
            {
                StartSend();
            }
            return 1;
        }

        /// <summary>
        /// 查找批量发送短信的关联ID
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public int findContactByMobileNo(string mobile)
        {
            // Input that is not 11 characters returns -1 without scanning. The scan expects
            // _listContacts to be set, which SendSMS or getMobileNo does.
            if (mobile.Length != 11)
            {
                return -1;
            }
            for (int i = 0; i < _listContacts.Count; i++)
            {
                if (_listContacts[i].PersonalInfo.MobileNo == mobile)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 查找批量发送短信的关联ID
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        private int findContactBySID(string sid)
        {
            // Returns the index of the first contact whose Uri.Id equals sid, or -1.
            for (int i = 0; i < _listContacts.Count; i++)
            {
                if (_listContacts[i].Uri.Id == sid)
                {
                    return i;
                }
            }
            return -1;
        }

        public string getMobileNo(string id)
        {
            // Only the first call builds the snapshot. Later calls reuse whatever list SendSMS or
            // this method last stored.
            if (_listContacts == null)
            {
                _listContacts = _contactBase.getAllContactList();
            }
            for (int i = 0; i < _listContacts.Count; i++)
            {
                if (_listContacts[i].Uri.Id == id)
                {
                    return _listContacts[i].PersonalInfo.MobileNo;
                }
            }
            // With no match the id itself is returned, so the return value alone does not tell a
            // miss from a found number.
            return id;
        }
    }
}
