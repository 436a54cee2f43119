/*
 * A contact kind that reads its display name from personal info, caches a numeric sid taken from
 * its URI, carries an IVR flag and raises a portrait-changed event. It writes its personal and
 * extended data as a contact XML element for contact-set requests. After the base parser runs, it
 * reads back the ivr-enabled attribute, so the flag round-trips as "1" or "0".
 */
using System;
using System.Xml;
using Imps.Client.Utils;
using Imps.Common;
using Imps.Utils;

namespace Imps.Client.Core
{
    public abstract class ImpsContact : NonFederationContact
    {
        private EventHandler _PortraitChanged;

        public ImpsContact(User owner, string uri)
            : base(owner, uri)
        {
        }

        public ImpsContact(User owner, string uri, bool getInfo)
            : base(owner, uri, getInfo)
        {
        }

        public override string DisplayName
        {
            get
            {
                return this.PersonalInfo.DisplayName;
            }
            internal set
            {
                // Stores the value as the user-set part of Name via CloneWithUserSetValue, then
                // asks PersonalInfo to recompute the DisplayName that the getter returns.
                this.PersonalInfo.Name = this.PersonalInfo.Name.CloneWithUserSetValue(value, string.Empty);
                this.PersonalInfo.UpdateDisplayName();
            }
        }

        long _sid;
        public long Sid
        {
            get
            {
                // 0 means the sid is not yet known, so it is parsed from the raw URI on first
                // read; if parsing yields 0, the URI is parsed again on every read.
                if (_sid == 0)
                {
                    _sid = IicUri.GetSidFromUri(Uri.Raw);
                }
                return _sid;
            }
            internal set
            {
                // Lets internal code set the sid directly; setting 0 makes the next read parse the
                // URI again.
                _sid = value;
            }
        }

        #region IvrEnbaled
        /// <summary>
        /// Defaults to true until a parsed ivr-enabled attribute says otherwise.
        /// </summary>
        private bool _ivrEnabled = true;
        public bool IvrEnabled
        {
            get
            {
                return _ivrEnabled;
            }
            set
            {
                _ivrEnabled = value;
            }
        }
        #endregion
        
        internal void InnerOnPortaitChanged(EventArgs e)
        {
            // Passes the handler to FuncDispatcher.InvokeEventHandlerInUiThread, with this contact
            // as the sender.
            FuncDispatcher.InvokeEventHandlerInUiThread(this, _PortraitChanged, e);
        }

        public event EventHandler PortraitChanged
        {
            // Synchronized accessors lock on this instance, so concurrent subscribe and
            // unsubscribe calls do not lose handlers.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._PortraitChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._PortraitChanged -= value;
            }
        }

        internal override void WriteContactSetInfoXml(XmlTextWriter writer)
        {
            // Produces contact, then personal, then extended elements; the three WriteEndElement
            // calls close them in reverse order.
            writer.WriteStartElement("contact");
            writer.WriteAttributeString("uri", this.Uri.Raw);
            // use personal
            writer.WriteStartElement("personal");
            // version, mobile-no and birthday-valid appear only when set, while most other
            // personal attributes are always written, even when empty.
            if (!string.IsNullOrEmpty(this.PersonalInfo.Version))
            {
                writer.WriteAttributeString("version", this.PersonalInfo.Version);
            }
            writer.WriteAttributeString("name", this.PersonalInfo.Name.ContactSetData);
            if (!string.IsNullOrEmpty(this.MobileNo))
            {
                writer.WriteAttributeString("mobile-no", this.MobileNo);
            }
            writer.WriteAttributeString("nickname", this.PersonalInfo.Nickname.ContactSetData);
            writer.WriteAttributeString("gender", ((int)this.PersonalInfo.Gender).ToString());
            // Dates use a fixed year-month-day form, so 7 March 1990 becomes 1990-03-07.
            writer.WriteAttributeString("birth-date", this.PersonalInfo.BirthDate.ContactSetData.ToString("yyyy-MM-dd"));
            if (this.PersonalInfo.IsBirthdayValid.ContactSetData)
            {
                writer.WriteAttributeString("birthday-valid", "1");
            }
            writer.WriteAttributeString("nation", this.PersonalInfo.UserNationality.ContactSetData);
            writer.WriteAttributeString("province", this.PersonalInfo.Province.ContactSetData.ToString());
            writer.WriteAttributeString("city", this.PersonalInfo.City.ContactSetData.ToString());
            writer.WriteAttributeString("impresa", this.Presence.MoodPhrase);
            writer.WriteAttributeString("job-title", this.PersonalInfo.JobTitle.ContactSetData);

            // Enums are written as their integer values, not as their names.
            writer.WriteAttributeString("lunar-animal", ((int)this.PersonalInfo.LunarAnimal).ToString());
            writer.WriteAttributeString("horoscope", ((int)this.PersonalInfo.Horoscope).ToString());
            writer.WriteAttributeString("blood-type", ((int)this.PersonalInfo.BloodType.ContactSetData).ToString());
            writer.WriteAttributeString("portrait-crc", this.PersonalInfo.PortraitCrc.ToString());
            // Written as "1" or "0"; ParseInfoNode reads it back with the same encoding.
            writer.WriteAttributeString("ivr-enabled", this.IvrEnabled ? "1" : "0");
            writer.WriteAttributeString("provisioning", this.PersonalInfo.Provision.ToString());
            // only add non-empty field
            XmlHelper.WriteAttributeStringNotEmpty(writer, "home-phone", this.PersonalInfo.HomePhone.ContactSetData);
            XmlHelper.WriteAttributeStringNotEmpty(writer, "work-phone", this.PersonalInfo.WorkPhone.ContactSetData);
            XmlHelper.WriteAttributeStringNotEmpty(writer, "other-phone", this.PersonalInfo.OtherPhone.ContactSetData);
            XmlHelper.WriteAttributeStringNotEmpty(writer, "personal-email", this.PersonalInfo.PersonalEmail.ContactSetData);
            XmlHelper.WriteAttributeStringNotEmpty(writer, "work-email", this.PersonalInfo.WorkEmail.ContactSetData);
            XmlHelper.WriteAttributeStringNotEmpty(writer, "other-email", this.PersonalInfo.OtherEmail.ContactSetData);
            writer.WriteAttributeString("primary-email", this.PersonalInfo.PrimaryEmail.ContactSetData.ToString());
            XmlHelper.WriteAttributeStringNotEmpty(writer, "company", this.PersonalInfo.Company.ContactSetData);
            XmlHelper.WriteAttributeStringNotEmpty(writer, "company-website", this.PersonalInfo.CompanyWebsite.ContactSetData);
            // end use personal
            writer.WriteEndElement();

            writer.WriteStartElement("extended");
            writer.WriteAttributeString("score-level", this.PersonalInfo.ScoreLevel.ToString());
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        
        internal override void ParseInfoNode(System.Xml.XmlNode node, DownloadPortraitPriority priority, string requestedProperties)
        {
            base.ParseInfoNode(node, priority, requestedProperties);
            XmlReader childReader = new XmlNodeReader(node);
            // ReadToFollowing finds the first personal element after the start of the node; if
            // there is none, the IVR flag is left unchanged.
            if (childReader.ReadToFollowing("personal"))
            {
                // SuspendUpdate and ResumeUpdate are paired around the attribute read.
                this.PersonalInfo.SuspendUpdate();
                if (childReader.MoveToAttribute("ivr-enabled"))
                {
                    // Only the exact value "1" enables IVR; any other value, including "true",
                    // disables it.
                    this.IvrEnabled = ((childReader.Value == "1") ? true : false);
                }
                this.PersonalInfo.ResumeUpdate();
            }

        }
    }
}
