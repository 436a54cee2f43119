using System;
using System.IO;
using System.Xml;

using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Resource;
using Imps.Client.Utils;
using Imps.Common;
using Imps.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// The presence of the user himself. Unlike a contact's presence it keeps the state the user
    /// chose, Invisible included; the server is told the state others may see
    /// (Presence.GetServerPresence), as the REGISTER body does. Changes go to the server as an
    /// "S" request with the event SetPresence and a presence element shaped like the ones
    /// LoadXmlNode reads: "basic" for the main presence, extended "sms" for the SMS status.
    /// </summary>
    public class UserPresence : Presence, ICommittable
    {
        private User _owner;
        private int _previousPresencePriority;

        public UserPresence(User owner)
            : base(MainPresence.Offline, string.Empty)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            _owner = owner;
        }

        /// <summary>
        /// The priority of the presence remembered from the previous logon; it is kept with the
        /// presence the user sets.
        /// </summary>
        public int PreviousPresencePriority
        {
            get { return _previousPresencePriority; }
            set { _previousPresencePriority = value; }
        }

        /// <summary>
        /// The raw value is only rounded to a known state; Invisible, SmsOnline and OfflineLogin
        /// stay as they are.
        /// </summary>
        internal override void UpdateValue()
        {
            Value = GetValidPresence(RealValue);
        }

        public void AsyncChangeMainPresence(MainPresence presence, string desc)
        {
            AsyncChangeMainPresence(presence, desc, null);
        }

        /// <summary>
        /// Once the server accepts, the new state and text are taken and remembered as the
        /// presence to log on with next time; op then gets Successed.
        /// </summary>
        public void AsyncChangeMainPresence(MainPresence presence, string desc, AsyncBizOperation op)
        {
            if (desc == null)
                desc = string.Empty;

            SendSetPresence(op, writer =>
            {
                writer.WriteStartElement("basic");
                writer.WriteAttributeString("value", GetServerPresence((int)presence).ToString());
                writer.WriteAttributeString("desc", desc);
                writer.WriteEndElement();
            }, delegate
            {
                using (new Suspender(this))
                {
                    RealValue = (int)presence;
                    Text = desc;
                }
                _owner._lastPresence = new UserLastPresence(_owner, presence, PreviousPresencePriority);
            });
        }

        /// <summary>
        /// Sends the proposed SMS status; false when none is proposed. Once the server accepts,
        /// the proposed status becomes the status and op gets Successed.
        /// </summary>
        public bool CommitChanges(AsyncBizOperation op)
        {
            ProposedData<TimeSpan> smsStatus = SmsStatus;
            if (!smsStatus.HasProposedValue)
                return false;
            TimeSpan proposed = smsStatus.ProposedValue;

            SendSetPresence(op, writer =>
            {
                writer.WriteStartElement("extended");
                writer.WriteAttributeString("type", "sms");
                writer.WriteString(proposed.ToString());
                writer.WriteEndElement();
            }, delegate
            {
                SmsStatus = new ProposedData<TimeSpan>(proposed);
            });
            return true;
        }

        /// <summary>
        /// Sends S SetPresence with the given child of &lt;presence&gt;; on 200 applies the change and
        /// op gets Successed, otherwise the change failure is reported.
        /// </summary>
        private void SendSetPresence(AsyncBizOperation op, Action<XmlWriter> writePresence, Action applyChange)
        {
            SipRequest req = _owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader(ConstTable.SipCommand.SetPresence));
            req.Context = op;

            StringWriter sw = new StringWriter();
            XmlHelper.CreateXmlWriterForSipRequest(sw, null, (XmlWriter writer, object context) =>
            {
                writer.WriteStartElement("presence");
                writePresence(writer);
                writer.WriteEndElement();
            });
            req.Message.Body = sw.ToString();

            ErrorHelper.HandleSendRequestErrorAndTimeout(req, _owner, op, StringTable.Presence.MsgChangeFailed);
            req.FinalResponseReceived += delegate(object sender, SipResponseReceivedEventArgs e)
            {
                if (!e.Response.IsOK)
                {
                    LogHelper.LogReceivedSipMessage(e.Response);
                    _owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Presence.MsgChangeFailed), op);
                    return;
                }

                applyChange();

                if (op != null)
                    op.FireSuccessedInUiThread(EventArgs.Empty);
            };
            _owner.SendSipMessage(req);
        }

        /// <summary>
        /// A buddy added to the list gets the ringback tone the user has set (CrbtToMe, read from
        /// the user's own "ring-back-tone" presence) as the tone set towards him.
        /// </summary>
        internal void update_buddy_crbttobuddy(Contact contact)
        {
            NonFederationContact buddy = contact as NonFederationContact;
            CrbtToBuddy crbt = CrbtToMe as CrbtToBuddy;
            if (buddy != null && crbt != null)
            {
                buddy.CrbtToBuddy = crbt.ToneCode;
            }
        }
    }
}
