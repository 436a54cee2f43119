/*
 * Models one line in a conversation window and how it is saved to history. The abstract base
 * stores the dialog, content, sender name and URI, direction and creation time. SaveMessage turns
 * these into a history record, working out the sender and receivers from the dialog. Subclasses
 * only fix direction or content at construction: plain notices, instant and SMS messages with a
 * sender, file-share messages with transfer flags, a history-disabled notice, and join/leave
 * notices built from localized templates.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Diagnostics.CodeAnalysis;
using Imps.Utils;
using Imps.Client.Resource;
using Imps.Client.Utils;
using Imps.Common;


namespace Imps.Client.Core {
    /// <summary>
    ///消息的基类
    /// </summary>
    public abstract class Message {

        private Dialog _dialog;
        private string _messageId;
        private string _content;
        private DateTime _time;
        private bool _isReceive;
        private string _from;
        private string _fromUri;
        private bool _newLine = true;
        private MessageType _messageType = MessageType.IM;
        private string _fromSid;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="content"></param>
        /// <param name="isReceive"></param>
        public Message(Dialog dialog, string content, bool isReceive) {
            _dialog = dialog;
            _content = content;
            _isReceive = isReceive;
            // Time starts as the local creation time; the internal setter lets code in this
            // assembly replace it.
            _time = DateTime.Now;
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public MessageType MessageType {
            get { return _messageType; }
            set { _messageType = value; }
        }

        /// <summary>
        /// 指示该消息是否是消息列表中的其中一条
        /// </summary>
        public bool NewLine {
            get { return _newLine; }
            set { _newLine = value; }
        }

        /// <summary>
        /// 指示该消息是否是接收。
        /// </summary>
        public bool IsReceive {
            get { return _isReceive; }
            internal set { _isReceive = value; }
        }

        /// <summary>
        /// 消息的标识
        /// </summary>
        public string MessageId {
            get { return _messageId; }
            internal set { _messageId = value; }
        }

        /// <summary>
        /// 消息所在的会话
        /// </summary>
        public Dialog OwnerDialog {
            get { return _dialog; }
        }

        /// <summary>
        /// 发送或者接收消息的时间
        /// </summary>
        public DateTime Time {
            get { return _time; }
            internal set { _time = value; }
        }

        /// <summary>
        /// 发件人的昵称 或者 发送者的SID
        /// </summary>
        public string From {
            get { return _from; }
            internal set { _from = value; }
        }

        /// <summary>
        /// 发送者的SIP URI
        /// </summary>
        public string FromUri {
            get { return _fromUri; }
            internal set { _fromUri = value; }
        }

        /// <summary>
        /// 是否是接受方发送过来的消息，还是发送方自己的消息。
        /// </summary>
        public bool IsAccept {
            // Compares the string form of the owner's URI with FromUri, so a message whose FromUri
            // is null counts as coming from someone else.
            get { return OwnerDialog.Owner.Uri.ToString() != FromUri; }
        }

        /// <summary>
        /// 消息内容
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Content")]
        public string Content {
            get { return _content; }
            internal set { _content = value; }
        }

        /// <summary>
        /// 发信人的SID
        /// </summary>
        public string FromSid {
            get { return _fromSid; }
            set { _fromSid = value; }
        }

        /// <summary>
        /// 将消息保存到消息历史记录
        /// </summary>
        public virtual void SaveMessage() {
            try {
                // Saved only when the dialog both wants messages saved and allows history;
                // failures are logged, never thrown. The stored text is the Text that TagParser
                // produces from Content, not Content itself.
                if (OwnerDialog.SaveMessage && OwnerDialog.EnableSaveHistory) {
                    Imps.Client.Core.History.IHistoryManager hisMan = OwnerDialog.Owner.HistoryManager;
                    Player sender = new Player(this.FromUri, this.From, this.IsAccept ? PlayerType.Contact : PlayerType.User);
                    List<Player> receiver = GetReceviers(sender);
                    IMessage msg = new InstantMessage(MessageId, sender, Imps.Utils.TagParser.TagParser.Create(Content, true).Text, receiver.ToArray());
                    msg.Type = MessageType;
                    msg.Time = Time;
                    hisMan.SaveMessage(msg);
                }
            }
            catch (Exception err) {
                ClientLogger.WriteGeneral("保存消息历史失败", err.ToString());
            }
        }

        /// <summary>
        /// Multi-party dialogs list every participant except the sender of a received message, and
        /// a participant with the owner's URI is typed User. Example: owner A receives from B in a
        /// group of A, B and C, so the receivers are A and C. In one-to-one dialogs, a personal
        /// group dialog records the group as the single receiver with status Successed. Otherwise a
        /// received message goes to the owner and a sent one to the first participant.
        /// </summary>
        private List<Player> GetReceviers(Player sender) {
            List<Player> receiver = new List<Player>(); ;
            if (_dialog.IsMulitiConversation) {
                foreach (ConversationParticipant part in _dialog.Participants) {
                    bool isMe = IsAccept && part.Contact.Uri.Raw == this.FromUri;
                    if (isMe)
                        continue;
                    Player p = new Player(part.Contact.Uri.Raw, part.Contact.DisplayName, part.Contact.Uri.Raw == OwnerDialog.Owner.Uri.Raw ? PlayerType.User : PlayerType.Contact);
                    receiver.Add(p);
                }
            }
            else {
                if (_dialog is PersonalGroupDialog) {
                    PersonalGroup group = (_dialog as PersonalGroupDialog).Group;
                    receiver.Add(new Player(group.Uri.Raw, group.GroupInfo.Name.Value, PlayerType.Group, MessageStatus.Successed));
                }
                else {
                    receiver.Add(IsAccept ? new Player(OwnerDialog.Owner.Uri.Raw, OwnerDialog.Owner.Nickname, PlayerType.User) : new Player(_dialog.Participants[0].Contact.Uri.Raw, _dialog.Participants[0].Contact.DisplayName, PlayerType.Contact));
                }
            }
            return receiver;
        }

        /// <summary>
        /// 获取消息正文内容
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return Content;
        }

        /// <summary>
        /// 获取消息发送时间
        /// </summary>
        public string MsgTime {
            get {
                IMConversationSetting setting = _dialog.Owner.Configuration.UserSetting.ConversationSetting;
                // Example: with timestamps on, a message from today at 14:07 gives "(14:07):", one
                // from an earlier day uses the MM-dd HH:mm form, and with timestamps off the
                // result is empty.
                bool showTime = setting.ShowTimestampEveryMsg.Value;
                if (showTime) {
                    DateTime t = Time;
                    if (t.Date == DateTime.Now.Date)
                        return string.Format("({0}):", Time.ToString("HH:mm"));
                    else
                        return string.Format("({0}):", Time.ToString("MM-dd HH:mm"));
                }
                else {
                    return "";
                }
            }
        }
    }

    /// <summary>
    /// 一般的提示信息
    /// </summary>
    public class CommonMessage : Message {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="content"></param>
        public CommonMessage(Dialog dialog, string content)
            : base(dialog, content, false) {
        }
    }

    /// <summary>
    /// 表示即时消息
    /// </summary>
    public class IMMessage : Message {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="content"></param>
        public IMMessage(Dialog dialog, string content, string from, string fromUri, bool isReceive)
            : base(dialog, content, isReceive) {
            // IMMessage, SMSMessage and ShareContentMessage differ from CommonMessage only in
            // taking a sender name and URI and a direction chosen by the caller.
            From = from;
            FromUri = fromUri;
        }
    }

    /// <summary>
    /// 短消息
    /// </summary>
    public class SMSMessage : Message {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="content"></param>
        public SMSMessage(Dialog dialog, string content, string from, string fromUri, bool isReceive)
            : base(dialog, content, isReceive) {
            From = from;
            FromUri = fromUri;
        }
    }

    /// <summary>
    /// 文件文送消息
    /// </summary>
    public class ShareContentMessage : Message {

        /// <summary>
        /// Both flags start false and Context is null until assigned.
        /// </summary>
        private bool _isFailed;
        private bool _isDownloadComplete;
        private ShareContent _context;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="content"></param>
        public ShareContentMessage(Dialog dialog, string content, string from, string fromUri, bool isReceive)
            : base(dialog, content, isReceive) {
            From = from;
            FromUri = fromUri;
        }

        /// <summary>
        /// 消息关联的共享内容
        /// </summary>
        public ShareContent Context {
            get { return _context; }
            set { _context = value; }
        }

        /// <summary>
        /// 指示是否已经接完成了
        /// </summary>
        public bool IsDownloadComplete {
            get { return _isDownloadComplete; }
            internal set { _isDownloadComplete = value; }
        }

        /// <summary>
        /// 指示是否文件接收失败
        /// </summary>
        public bool IsFailed {
            get { return _isFailed; }
            internal set { _isFailed = value; }
        }
    }

    /// <summary>
    /// 表示会话中管理员禁用了保存聊天历史记录的消息类
    /// </summary>
    public class EnableSaveHistoryMessage : Message {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="content"></param>
        public EnableSaveHistoryMessage(Dialog dialog, string content)
            : base(dialog, content, true) {
        }
    }

    /// <summary>
    /// 参与者加入和离开的消息
    /// </summary>
    public class ParticipantJoinAndLeftMessage : Message {

        private bool _isLeave;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="name"></param>
        /// <param name="isLeave"></param>
        public ParticipantJoinAndLeftMessage(Dialog dialog, string name, bool isLeave)
            : base(dialog, null, true) {
            // The base receives null content, which is replaced here by the join or leave
            // template, after the name has been run through StringHelper.EncodString.
            _isLeave = isLeave;
            name = StringHelper.EncodString(name);
            if (isLeave)
                Content = string.Format(StringTable.Conversation.MsgParticipantLeft, name);
            else
                Content = string.Format(StringTable.Conversation.MsgParticipantJoin, name);
        }

        /// <summary>
        /// 是离开还是加入
        /// </summary>
        public bool IsLeave {
            get { return _isLeave; }
        }
    }
}
