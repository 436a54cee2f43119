/*
 * Turns recipient strings into contacts from ContactBase's list and hands the message to the
 * host's ConversationControl, either as one send per contact or as one send for the whole list. An
 * 11-character string is matched against a contact's mobile number; any other string is matched
 * against its Uri.Id. A recipient with no match is reported through doSDK_Error with
 * ErrorType.SendSMS and does not stop the others. The contact list is reloaded on each list send
 * and shared with the lookup helpers.
 */
using System;
using System.Collections.Generic;

using Imps.Client.Pc;
using Imps.Client.Core;
using Imps.Client.Utils;

using Imps.Common;
using Imps.Utils;
using SolleRel.TalraTor.Event;

namespace SolleRel.TalraTor.Contact{
    /// <summary>
    /// 群发信息（打包一起发送）
    /// </summary>
    public class SendMultiIMControl {
        /// <summary>
        /// This class works on the ConversationControl of this TalraTor.
        /// </summary>
        private TalraTor _frameworkWin;
        private AsyncBizOperation op;
        /// <summary>
        /// Reloaded by SendIM(list, msg, ...) and read by the find methods, which need it to be
        /// non-null.
        /// </summary>
        private List<Imps.Client.Core.Contact> _listContacts;
        private ContactBase _contactBase;

        /// <summary>
        ///
        /// </summary>
        /// <param name="framework">TalraTor--用于异常提示和触发SDK_Error事件</param>
        /// <param name="contactBase">联系人管理器</param>
        public SendMultiIMControl(TalraTor framework, ContactBase contactBase) {
            _frameworkWin = framework;
            _contactBase = contactBase;

            //成功发送动作
            if (op == null){
                op = new AsyncBizOperation();
                op.Successed += new EventHandler(op_Successed);
                op.ImpsError += new EventHandler<ImpsErrorEventArgs>(op_ImpsError);
            }
        }

        /// <summary>
        /// 指定用户发送消息
        /// </summary>
        /// <param name="id"></param>
        public int SendIM(string id, string msg) {
            List<string> color = new List<string>();
            color.Add(id);
            return SendIM(color, msg, false);
        }

        /// <summary>
        /// 群发消息
        /// </summary>
        /// <param name="list">收信人列表，11位手机号(比如："13800138000")或5位手机号(比如"138*****000")或sid(比如 "12008520")</param>
        /// <param name="msg">短信内容</param>
        public int SendIM(List<string> list, string msg) {
            return SendIM(list, msg, false);
        }

        /// <summary>
        /// Returns -1 for a null or empty list or an empty contact list, 0 when no recipient
        /// matched, and 1 once at least one contact was sent to.
        /// </summary>
        public int SendIM(List<string> list, string msg, bool OneConversation) {
            if ((list == null) || (list.Count == 0)) {
                return -1;
            }
            List<Imps.Client.Core.Contact> selectedContacts = new List<Imps.Client.Core.Contact>();
            _listContacts = _contactBase.getAllContactList();
            int contactIndex = 0;
            if ((this._listContacts == null) || (this._listContacts.Count == 0)) {
                return -1;
            }
            for (int i = 0; i < list.Count; i++) {
                // Length alone decides the lookup: "13800138000" and the masked "138*****000" both
                // have 11 characters and are compared exactly with MobileNo, while "12008520" is
                // compared with Uri.Id.
                if (list[i].Length == 11) {
                    contactIndex = findContactByMobileNo(list[i]);
                } else {
                    contactIndex = findContactBySID(list[i]);
                }
                // Duplicates are not removed, so a recipient listed twice gets the message twice.
                if (contactIndex >= 0) {
                    selectedContacts.Add(_listContacts[contactIndex]);
                } else {
                    _frameworkWin.doSDK_Error(this, ErrorType.SendSMS, "没有找到该用户：" + list[i]);
                }
            }

            return sendIM_Base(ref selectedContacts, ref msg);
        }

        private int sendIM_Base(ref List<Imps.Client.Core.Contact> selectedContacts, ref string msg) {
            return sendIM_Base(ref selectedContacts, ref msg, false);
        }

        /// <summary>
        /// Returns 1 whenever the list is non-empty; the result does not reflect whether each send
        /// succeeded.
        /// </summary>
        private int sendIM_Base(ref List<Imps.Client.Core.Contact> selectedContacts, ref string msg, bool OneConversation) {
            if ((selectedContacts == null) || (selectedContacts.Count == 0)) {
                return 0;
            }

            //group message.
            if (OneConversation) {
                // Passing the whole list makes a single call for all contacts; the loop below
                // makes one call per contact in list order.
                _frameworkWin.ConversationControl.SendIM(selectedContacts, msg);
            } else {
                for (int j = 0; j < selectedContacts.Count; j++) {
                    _frameworkWin.ConversationControl.SendIM(selectedContacts[j], msg);
                }
            }

            return 1;
        }

        private void op_Successed(object sender, EventArgs e) {
        }

        private void op_ImpsError(object sender, ImpsErrorEventArgs e) {
        }

        //查找联系人
        public int findContactByMobileNo(string mobile) {
            // Returns the index of the first contact whose MobileNo equals the input exactly; any
            // input not 11 characters long gives -1 at once.
            if (mobile.Length != 11) {
                return -1;
            }
            for (int i = 0; i < _listContacts.Count; i++) {
                if (_listContacts[i].PersonalInfo.MobileNo == mobile) {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the index of the first contact whose Uri.Id equals sid exactly, or -1.
        /// </summary>
        private int findContactBySID(string sid) {
            for (int i = 0; i < _listContacts.Count; i++) {
                if (_listContacts[i].Uri.Id == sid) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads the contact list only if none is cached, so it may use the list from an earlier
        /// SendIM.
        /// </summary>
        public string getMobileNo(string id) {
            if (_listContacts == null) {
                _listContacts = _contactBase.getAllContactList();
            }
            for (int i = 0; i < _listContacts.Count; i++) {
                if (_listContacts[i].Uri.Id == id) {
                    return _listContacts[i].PersonalInfo.MobileNo;
                }
            }
            // With no match the id itself is returned, so getMobileNo("12008520") gives back
            // "12008520".
            return id;
        }
    }
}
