/*
 * Holds one contact's presence on top of the shared Presence storage and adjusts what is shown by
 * login state, provisioning, contact type and relationship. Raw server values arrive through
 * RealValue, whose base setter calls the overridden UpdateValue; that method either forces Offline
 * or Invisible or falls back to the base mapping. RealValue also counts its first sets, so
 * IsLogonPresence can tell the first report after a reset from later changes, and Clear resets
 * that counter. AsyncGetPresence sends a GetPresence SIP request for this contact's mobile device
 * status, and its response handler only logs failures.
 */
using System;
using System.IO;

using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Common;
using Imps.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 表示联系人的状态。
    /// </summary>
    /// <remarks>对象线程安全。</remarks>
    public class ContactPresence : Presence
    {
        /// <summary>
        /// The contact this presence belongs to; its own Owner is the object used to create and
        /// send SIP requests and to look up the current login presence.
        /// </summary>
        private Contact _owner;
        /// <summary>
        /// Counts RealValue assignments but stops at 2, so it only ever holds 0, 1 or 2. A new
        /// instance starts at 0, the first set makes it 1 and the second makes it 2, after which
        /// IsLogonPresence reports false.
        /// </summary>
        private int _setCount;

        /// <summary>
        /// 获取和设置当前情况的在线状态的短消息文本。
        /// </summary>
        public string MoodPhrase
        {
            get
            {
                // For contacts whose relationship is not agreed, the stored mood phrase is kept
                // but reads as an empty string.
                if (Owner.RelationStatusIsAgree)
                {
                    return InnerGetPropertyValue<string>("MoodPhrase");
                }
                else
                {
                    return String.Empty;
                }
            }
            internal set
            {
                InnerSetPropertyValue("MoodPhrase", value);
            }
        }

        public bool ShowCrbtToBuddyText
        {
            get
            {
                // Reads as true when the property has never been set.
                return InnerGetPropertyValue<bool>("show-crbt-to-buddy-text", true);
            }
            internal set
            {
                InnerSetPropertyValue("show-crbt-to-buddy-text", value);
            }
        }

        public CrbtToBuddy CrbtToBuddy
        {
            get
            {
                return InnerGetPropertyValue<CrbtToBuddy>("crbt-to-buddy");
            }
            internal set
            {
                InnerSetPropertyValue("crbt-to-buddy", value);
            }
        }

        /// <summary>
        /// An explicit value overrides the count-based answer; null means the answer comes from
        /// _setCount.
        /// </summary>
        bool? _isLogonPresence = null;
        public bool IsLogonPresence
        {
            get
            {
                if (_isLogonPresence.HasValue)
                    return _isLogonPresence.Value;
                else
                    return _setCount <= 1;
            }
            internal set
            {
                _isLogonPresence = value;
            }
        }

        internal override int RealValue
        {
            get
            {
                return base.RealValue;
            }
            set
            {
                // Counting stops at 2 because IsLogonPresence only needs to know whether more than
                // one value has arrived, and it keeps the field from growing.
                if (_setCount <= 1)
                {
                    _setCount++;
                }
                // The base setter stores the raw value and then calls UpdateValue, which resolves
                // to the override in this class.
                base.RealValue = value;
            }
        }

        /// <summary>
        /// 获取自身状态的所有者。
        /// </summary>
        public Contact Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// 创建 <see cref="ContactPresence"/> 的新实例。
        /// </summary>
        public ContactPresence(Contact owner)
            : base(MainPresence.Invisible, String.Empty)
        {
            _owner = owner;
        }

        #region 事件

        internal event EventHandler<PropertiesChangedEventArgs> InnerPropertiesChanged;
        protected override void OnPropertiesChanged(PropertiesChangedEventArgs e)
        {
            // Internal subscribers are dispatched first, then the base class raises its own
            // notification.
            FuncDispatcher.OnEventHandler(this, InnerPropertiesChanged, e);
            base.OnPropertiesChanged(e);
        }

        internal event EventHandler<ImpsValueChangedEventArgs<MainPresence>> InnerMainPresenceChanged;
        #endregion

        internal override void Clear()
        {
            // Resetting both fields makes the next RealValue set count again as the logon
            // presence.
            _isLogonPresence = null;
            _setCount = 0;
            base.Clear();
        }

        public override MainPresence MainPresence
        {
            get
            {
                // Reads the displayed value produced by UpdateValue, not the raw RealValue.
                return (MainPresence)Value;
            }
        }

        /// <summary>
        /// Mobile buddies are never displayed as online, whatever value is passed. For other
        /// contacts only SmsOnline and Offline count as not online, and the argument is checked
        /// rather than this object's own state.
        /// </summary>
        public bool IsDisplayOnline(MainPresence mainPresence)
        {
            if (mainPresence == MainPresence.SmsOnline
                || mainPresence == MainPresence.Offline
                || Owner.Type == ContactType.MobileBuddy
                )
            {
                return false;
            }
            return true;
        }

        internal override void UpdateValue()
        {
            // The checks run in order and the first match wins. While the current login presence
            // is OfflineLogin, every contact is shown as Offline.
            if (LoginFramework.GetCurrentLoginPresence(Owner.Owner) == MainPresence.OfflineLogin)
            {
                Value = (int)MainPresence.Offline;
                return;
            }

            // A contact with Provision 0 shows Offline and gets the largest SMS time.
            // TimeSpan.MaxValue has far more than 30 days, so the SmsStatus setter starts no
            // countdown timer for it.
            if (Owner.PersonalInfo.Provision == 0)
            {
                Value = (int)MainPresence.Offline;
                SmsStatus = new ProposedData<TimeSpan>(TimeSpan.MaxValue);
                return;
            }

            // Personal group members skip this check. Any other chat friend, stranger or mobile
            // buddy, or any contact whose RelationStatus is not 1, shows as Invisible.
            if (_owner.Type != ContactType.PersonalGroupMember)
            {
                if (_owner.Type == ContactType.ChatFriend || 
                    _owner.Type == ContactType.Stranger || 
                    _owner.Type == ContactType.MobileBuddy || 
                    Owner.RelationStatus != 1)
                {
                    Value = (int)MainPresence.Invisible;
                    return;
                }
            }

            // -1 is the sentinel set by the constructor and Clear, meaning no raw value has
            // arrived yet.
            if (RealValue == -1)
            {
                Value = (int)MainPresence.Invisible;
                return;
            }

            // An Offline report with no remaining SMS online time is shown as Invisible rather
            // than Offline.
            if (RealValue == (int)MainPresence.Offline && SmsStatus.OriginalValue <= TimeSpan.Zero)
            {
                Value = (int)MainPresence.Invisible;
                return;
            }

            // In every other case the base class maps the raw value through AdjustContactPresence.
            base.UpdateValue();
        }

        protected override int Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Replaces the base setter, so the base's capture of the previous value into
                // _lastValue does not run for contacts. The value goes straight to
                // InnerSetPropertyValue with the extra true argument.
                InnerSetPropertyValue("value", value, true);
            }
        }

        public ClientType ClientTypeType
        {
            // Converts the string ClientType from the base class into the enum through
            // ClientTypeHelper.
            get { return ClientTypeHelper.String2ClientType(this.ClientType); }
        }

        public bool AsyncGetPresence(AsyncBizOperation op)
        {
            // The request is built by the contact's owner with method "S", and a GetPresence event
            // header is added to it.
            SipRequest req = _owner.Owner.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetPresence"));
            // The business operation travels with the request as its context.
            req.Context = op;
            StringWriter strWriter = new StringWriter();

            // The body is a query whose contacts element names this contact's raw URI and whose
            // presence element asks only for the mobile-device-status extended type.
            XmlHelper.CreateXmlWriterForSipRequest(strWriter, null, (writer, context) =>
            {
                writer.WriteStartElement(("query"));
                {
                    writer.WriteStartElement(("contacts"));
                    {
                        writer.WriteStartElement(("contact"));
                        {
                            writer.WriteAttributeString("uri", this.Owner.Uri.Raw);
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement(("presence"));
                    {
                        writer.WriteStartElement(("extended"));
                        {
                            writer.WriteAttributeString("types", "mobile-device-status");
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
            req.Message.Body = strWriter.ToString();
            // The writer is disposed only after its text has been copied into the message body.
            strWriter.Dispose();
            // Error and timeout handling is attached before the request is sent.
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            // The handler is subscribed before SendSipMessage so the final response cannot arrive
            // unobserved.
            req.FinalResponseReceived += req_FinalResponseReceived;
            this.Owner.Owner.SendSipMessage(req);
            // Returns true as soon as the request has been handed off; the outcome arrives later
            // in req_FinalResponseReceived.
            return true;
        }

        void req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse res = e.Response;
            // A non-OK response is logged. An OK response needs no work here and is left alone.
            if (!res.IsOK)
            {
                LogHelper.LogReceivedSipMessage(res);
                return;
            }
        }
    }
}
