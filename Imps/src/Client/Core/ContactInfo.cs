/*
 * Holds the profile of one contact. Each field is kept under a string key in the inherited
 * property store, and most fields are ContactInfoItem values that carry a server-supplied
 * (contact-set) value next to the user's own edits (user-set and proposed values). Server XML
 * comes in through the LoadContactSetXmlNode and LoadUserSetXmlNode variants, each run inside a
 * Suspender scope, and UpdateDisplayName recomputes DisplayName from the merged data.
 * CommitProposedProperties sends the staged edits as a SIP request. Its response handler reloads
 * the user-set attributes from the reply, stores the returned version and saves the contact list.
 * Pinyin spell codes for Name and Nickname are cached lazily in private fields, and the Name and
 * Nickname setters clear them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Resource;
using Imps.Common;
using Imps.Utils;
using Imps.Client;

namespace Imps.Client.Core
{
	/// <summary>
	/// Profile of a single Contact, fixed at construction. The values live in the inherited
	/// InnerData store under the same keys passed to InnerGetPropertyValue and
	/// InnerSetPropertyValue, which lets CopyTo merge two instances key by key.
	/// </summary>
	public class ContactInfo : PersonalInfoBase
	{
		// ******** 以下是属性 ********

		private Contact _owner;
		/// <summary>
		/// Version string of the user-set data. It is set only after a reply carries a non-empty
		/// "version" attribute, and CopyTo copies it when it changes the target.
		/// </summary>
		private string _userSetVersion = string.Empty;
		/// <summary>
		/// Kept in a plain field rather than the keyed store, so it never passes through
		/// InnerSetPropertyValue and CopyTo has to copy it by hand.
		/// </summary>
		private string _mobileNoUserSet = string.Empty;
		/// <summary>
		/// Cached spell codes, where an empty string means not yet computed. The getters below fill
		/// these on first read, and the Name and Nickname setters reset them to empty so the next
		/// read recomputes them from the new text.
		/// </summary>
		private string _nicknamePYFull = string.Empty;
		private string _namePYFull = string.Empty;
		private string _nameUserSetPYFull = string.Empty;
		/// <summary>
		/// Abbreviated (first letter only) counterparts of the full spell codes above, cached and
		/// invalidated the same way.
		/// </summary>
		private string _nicknamePYAb = string.Empty;
		private string _namePYAb = string.Empty;
		private string _nameUserSetPYAb = string.Empty;

		// ******** 以下是构造函数 ********

		public ContactInfo(Contact owner)
		{
			// The owner must be assigned before UpdateDisplayName runs, because when no name or
			// nickname is known yet the display name falls back to Owner.Uri.
			_owner = owner;
			UpdateDisplayName();
		}

		// ******** 以下是公开属性 ********

		/// <summary>
		/// 获取属主联系人对象。
		/// </summary>
		public Contact Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Identity used by both response handlers to reject a reply whose "uri" attribute names
		/// another contact, and by the loaders to fall back to the number in a Tel URI.
		/// </summary>
		protected override IicUri OwnerUri
		{
			get { return _owner.Uri; }
		}

		/// <summary>
		/// The user that owns this contact, whose PortraitDownloader is asked to fetch a picture
		/// whenever a "portrait-crc" attribute is loaded.
		/// </summary>
		protected override User OwnerUser
		{
			get { return _owner.Owner; }
		}

		/// <summary>
		/// 获取用户给该联系人的手机号码。
		/// </summary>
		public string MobileNoUserSet
		{
			get { return _mobileNoUserSet; }
			internal set { _mobileNoUserSet = value; }
		}

		// ******** 以下是实例属性、字段用于内部 ********

		internal event EventHandler<PropertiesChangedEventArgs> InnerPropertiesChanged;

		/// <summary>
		/// InnerPropertiesChanged subscribers are dispatched through FuncDispatcher before the base
		/// implementation runs, so internal listeners see each change first.
		/// </summary>
		protected override void OnPropertiesChanged(PropertiesChangedEventArgs e)
		{
			FuncDispatcher.OnEventHandler(this, InnerPropertiesChanged, e);
			base.OnPropertiesChanged(e);
		}

		/// <summary>
		/// 姓名。
		/// </summary>
		public ContactInfoItem<string> Name
		{
			get
			{
                return InnerGetPropertyValue<ContactInfoItem<string>>("name");
            }
			// Clearing all four cached spell codes before storing the new item keeps NamePYFull,
			// NamePYAb and their user-set forms from returning codes computed from the old name.
			internal set
			{
				NamePYAb = string.Empty;
				NamePYFull = string.Empty;
				NameUserSetPYAb = string.Empty;
				NameUserSetPYFull = string.Empty;
				InnerSetPropertyValue("name", value);
			}
		}

		/// <summary>
		/// 昵称。
		/// </summary>
		public ContactInfoItem<string> Nickname
		{
			get
			{
				return InnerGetPropertyValue<ContactInfoItem<string>>("nickname");
			}
			// Same invalidation as Name, limited to the two nickname spell codes.
			internal set
			{
				NicknamePYFull = string.Empty;
				NicknamePYAb = string.Empty;
				InnerSetPropertyValue("nickname", value);
			}
		}

		/// <summary>
		/// 性别。
		/// </summary>
		public Gender Gender
		{
			// Stored as a bare Gender rather than a ContactInfoItem, so it has no user-set
			// override. It is filled only from the contact-set "gender" attribute.
			get { return InnerGetPropertyValue<Gender>("gender"); }
			internal set { InnerSetPropertyValue("gender", value); }
		}

		/// <summary>
		/// 生日。
		/// </summary>
		public ContactInfoItem<DateTime> BirthDate
		{
			// IsBirthdayValid is a ContactInfoItem<bool> used directly as a condition. When it is
			// false, a fresh item holding NullBirthDate is returned and any stored date stays
			// hidden. When it is true and nothing is stored, the same default item is returned.
			get
			{
				if (IsBirthdayValid)
				{
					return InnerGetPropertyValue<ContactInfoItem<DateTime>>("birth-date",
							new ContactInfoItem<DateTime>(NullBirthDate));
				}
				else
				{
					return new ContactInfoItem<DateTime>(NullBirthDate);
				}
			}
			internal set { InnerSetPropertyValue("birth-date", value); }
		}

		/// <summary>
		/// Gate for BirthDate, Age, LunarAnimal and Horoscope. Each of them reports its empty value
		/// (NullBirthDate, 0 or Unknown) while this is false.
		/// </summary>
		public ContactInfoItem<bool> IsBirthdayValid
		{
			get { return InnerGetPropertyValue<ContactInfoItem<bool>>("birthday-valid"); }
			internal set { InnerSetPropertyValue("birthday-valid", value); }
		}

		/// <summary>
		/// Returns 0 when the birthday is flagged invalid, or when the date is not later than
		/// NullBirthDate. Otherwise ImpsHelper.BirthdayToAge computes the age against
		/// User.ServerTime, not the local clock.
		/// </summary>
		public int Age
		{
			get
			{
				if (!IsBirthdayValid)
				{
					return 0;
				}

				var birthDateValue = this.BirthDate;
				if (birthDateValue == null || birthDateValue.Value <= NullBirthDate)
				{
					return 0;
				}
				else
				{
					return ImpsHelper.BirthdayToAge(birthDateValue.Value, User.ServerTime);
				}
			}
		}

		/// <summary>
		/// 用户国籍。
		/// </summary>
		public ContactInfoItem<string> UserNationality
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("nation"); }
			internal set { InnerSetPropertyValue("nation", value); }
		}

		/// <summary>
		/// 省。
		/// </summary>
		public ContactInfoItem<string> Province
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("province"); }
			internal set { InnerSetPropertyValue("province", value); }
		}

		/// <summary>
		/// 市。
		/// </summary>
		public ContactInfoItem<int> City
		{
			// City is an integer code. The contact-set loader stores it only when the attribute
			// parses as an int, so a non-numeric value leaves the previous city untouched.
			get { return InnerGetPropertyValue<ContactInfoItem<int>>("city"); }
			internal set { InnerSetPropertyValue("city", value); }
		}

		/// <summary>
		/// 生肖。
		/// </summary>
		public LunarAnimal LunarAnimal
		{
			// Reads the stored animal only while IsBirthdayValid holds, and otherwise reports
			// LunarAnimal.Unknown. The value is filled only from the contact-set "lunar-animal"
			// attribute.
			get
			{
				if (IsBirthdayValid)
				{
					return InnerGetPropertyValue<LunarAnimal>("lunar-animal");
				}
				else
				{
					return LunarAnimal.Unknown;
				}
			}
			internal set { InnerSetPropertyValue("lunar-animal", value); }
		}

		/// <summary>
		/// 星座。
		/// </summary>
		public Horoscope Horoscope
		{
			// Same gating as LunarAnimal: Horoscope.Unknown is reported while the birthday is
			// flagged invalid.
			get
			{
				if (IsBirthdayValid)
				{
					return InnerGetPropertyValue<Horoscope>("horoscope");
				}
				else
				{
					return Horoscope.Unknown;
				}
			}
			internal set { InnerSetPropertyValue("horoscope", value); }
		}

		/// <summary>
		/// 血型。
		/// </summary>
		public ContactInfoItem<BloodType> BloodType
		{
			// Sent in commits as the enum's integer value and read back with
			// EnumHelper.IntStrToEnum, so the wire form is the number, not the enum name.
			get { return InnerGetPropertyValue<ContactInfoItem<BloodType>>("blood-type"); }
			internal set { InnerSetPropertyValue("blood-type", value); }
		}

		/// <summary>
		/// 住宅电话。
		/// </summary>
		public ContactInfoItem<string> HomePhone
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("home-phone"); }
			internal set { InnerSetPropertyValue("home-phone", value); }
		}

		/// <summary>
		/// 公司电话。
		/// </summary>
		public ContactInfoItem<string> WorkPhone
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("work-phone"); }
			internal set { InnerSetPropertyValue("work-phone", value); }
		}

		/// <summary>
		/// 其他电话。
		/// </summary>
		public ContactInfoItem<string> OtherPhone
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("other-phone"); }
			internal set { InnerSetPropertyValue("other-phone", value); }
		}

		/// <summary>
		/// Personal email address
		/// </summary>
		public ContactInfoItem<string> PersonalEmail
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("personal-email"); }
			internal set { InnerSetPropertyValue("personal-email", value); }
		}

		/// <summary>
		/// Unlike the inherited Version, which the contact-set loaders refresh, this tracks only
		/// the user-set data and is written only by the two response handlers and by CopyTo.
		/// </summary>
		public string UserSetVersion
		{
			get { return _userSetVersion; }
			internal set { _userSetVersion = value; }
		}

		/// <summary>
		/// Work email address
		/// </summary>
		public ContactInfoItem<string> WorkEmail
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("work-email"); }
			internal set { InnerSetPropertyValue("work-email", value); }
		}

		/// <summary>
		/// Other email address
		/// </summary>
		public ContactInfoItem<string> OtherEmail
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("other-email"); }
			internal set { InnerSetPropertyValue("other-email", value); }
		}

		/// <summary>
		/// Primary email 
		/// 0:Personal ;1: work ;2: other
		/// </summary>
		public ContactInfoItem<short> PrimaryEmail
		{
			// Stored as short. Commits write it with ToString, the contact-set loader reads it
			// with short.TryParse, and the user-set loader parses an int and narrows it with a
			// cast.
			get { return InnerGetPropertyValue<ContactInfoItem<short>>("primary-email"); }
			internal set { InnerSetPropertyValue("primary-email", value); }
		}

		/// <summary>
		/// Mobile Mail alias
		/// </summary>
		public ContactInfoItem<string> MobileMailAlias
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("alias"); }
			internal set { InnerSetPropertyValue("alias", value); }
		}

		/// <summary>
		/// 公司。
		/// </summary>
		public ContactInfoItem<string> Company
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("company"); }
			internal set { InnerSetPropertyValue("company", value); }
		}

		/// <summary>
		/// 公司网站。
		/// </summary>
		public ContactInfoItem<string> CompanyWebsite
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("company-website"); }
			internal set { InnerSetPropertyValue("company-website", value); }
		}

		/// <summary>
		/// 职位。
		/// </summary>
		public ContactInfoItem<string> JobTitle
		{
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("job-title"); }
			internal set { InnerSetPropertyValue("job-title", value); }
		}

		/// <summary>
		/// 职业。
		/// </summary>
		public ContactInfoItem<int> Occupation
		{
			get { return InnerGetPropertyValue<ContactInfoItem<int>>("occupation"); }
			internal set { InnerSetPropertyValue("occupation", value); }
		}

		/// <summary>
		/// 兴趣。
		/// </summary>
		public ContactInfoItem<int> Interest
		{
			get { return InnerGetPropertyValue<ContactInfoItem<int>>("interest"); }
			internal set { InnerSetPropertyValue("interest", value); }
		}

		/// <summary>
		/// 备注。
		/// </summary>
		public ContactInfoItem<string> Notes
		{
			// Notes are stored under the "profile" key, which is also the XML attribute name used
			// when loading and committing.
			get { return InnerGetPropertyValue<ContactInfoItem<string>>("profile"); }
			internal set { InnerSetPropertyValue("profile", value); }
		}

		/// <summary>
		/// Computes the full spell code of the nickname's contact-set text with EnableUnicodeLetter
		/// and caches it. Because empty means "not computed", a nickname whose spell code comes out
		/// empty is recomputed on every read.
		/// </summary>
		internal string NicknamePYFull
		{
			get
			{
				if (this._nicknamePYFull.Length == 0)
				{
					this.NicknamePYFull = SpellHelper.MakeSpellCode(this.Nickname.ContactSetData, SpellOptions.EnableUnicodeLetter);
				}
				return this._nicknamePYFull;
			}
			private set
			{
				this._nicknamePYFull = value;
			}
		}

		/// <summary>
		/// Same lazy computation as NicknamePYFull, applied to the contact-set part of Name.
		/// </summary>
		internal string NamePYFull
		{
			get
			{
				if (this._namePYFull.Length == 0)
				{
					this.NamePYFull = SpellHelper.MakeSpellCode(this.Name.ContactSetData, SpellOptions.EnableUnicodeLetter);
				}
				return this._namePYFull;
			}
			private set
			{
				this._namePYFull = value;
			}
		}

		/// <summary>
		/// Computed only when Name has user-set data, whose UserSetData is cast to string. Without
		/// user-set data this stays empty and nothing is computed.
		/// </summary>
		internal string NameUserSetPYFull
		{
			get
			{
				if (this._nameUserSetPYFull.Length == 0 && this.Name.HasUserSetData)
				{
					this.NameUserSetPYFull = SpellHelper.MakeSpellCode((string)this.Name.UserSetData, SpellOptions.EnableUnicodeLetter);
				}
				return this._nameUserSetPYFull;
			}
			private set
			{
				this._nameUserSetPYFull = value;
			}
		}

		/// <summary>
		/// First-letter-only spell code of the nickname's contact-set text, cached like the full
		/// form.
		/// </summary>
		internal string NicknamePYAb
		{
			get
			{
				if (this._nicknamePYAb.Length == 0)
				{
					this.NicknamePYAb = SpellHelper.MakeSpellCode(this.Nickname.ContactSetData, SpellOptions.FirstLetterOnly);
				}
				return this._nicknamePYAb;
			}
			private set
			{
				this._nicknamePYAb = value;
			}
		}

		/// <summary>
		/// First-letter-only spell code of the contact-set name, cached like NamePYFull.
		/// </summary>
		internal string NamePYAb
		{
			get
			{
				if (this._namePYAb.Length == 0)
				{
					this.NamePYAb = SpellHelper.MakeSpellCode(this.Name.ContactSetData, SpellOptions.FirstLetterOnly);
				}
				return this._namePYAb;
			}
			private set
			{
				this._namePYAb = value;
			}
		}

		/// <summary>
		/// First-letter-only spell code of the user-set name, with the same HasUserSetData
		/// condition as NameUserSetPYFull.
		/// </summary>
		internal string NameUserSetPYAb
		{
			get
			{
				if (this._nameUserSetPYAb.Length == 0 && this.Name.HasUserSetData)
				{
					this.NameUserSetPYAb = SpellHelper.MakeSpellCode((string)this.Name.UserSetData, SpellOptions.FirstLetterOnly);
				}
				return this._nameUserSetPYAb;
			}
			private set
			{
				this._nameUserSetPYAb = value;
			}
		}
		/// <summary>
		/// Plain int taken from the extended node's "score-level" attribute by
		/// LoadContactSetXmlNode_Extended.
		/// </summary>
		public int ScoreLevel
		{
			get { return InnerGetPropertyValue<int>("score-level"); }
			internal set { InnerSetPropertyValue("score-level", value); }
		}

		/// <summary>
		/// Written in this class only by UpdateDisplayName, so any input that affects it has to be
		/// followed by a call to that method.
		/// </summary>
		public string DisplayName
		{
			get { return InnerGetPropertyValue<string>("DisplayName"); }
			internal set { InnerSetPropertyValue("DisplayName", value); }
		}

		/// <summary>
		/// Exposes Gender to the base class through its abstract InnerGender member.
		/// </summary>
		public override Gender InnerGender
		{
			get { return Gender; }
		}

		/// <summary>
		/// 桌面割接新增
		/// 0表示关闭
		/// 1表示开启
		/// </summary>
		public int Provision
		{
			// Reads -1 when no value was ever stored, which the setter treats as neither on nor
			// off. Example: the first server load moving -1 to 1 only stores the value and
			// refreshes presence, with no subscribe, while a later change from 0 to 1 subscribes.
			get { return InnerGetPropertyValue<int>("Provision", -1); }
			internal set
			{
				var originalProvision = this.Provision;
				// Returning early on an unchanged value means repeated loads of the same
				// "provisioning" attribute trigger no presence refresh and no subscribe or
				// unsubscribe call.
				if (originalProvision == value)
				{
					return;
				}
				InnerSetPropertyValue("Provision", value);
				// Runs after the new value is stored, so the presence refresh happens with the
				// updated switch in place.
				Owner.Presence.UpdateValue();

				// 如果开关打开，则订阅
				if (value == 1 && originalProvision == 0)
				{                   
                    Owner.Owner.ContactList.AsyncSubscribePresence(true, this._owner, new AsyncBizOperation(), null);
				}
					// 如果开关关闭，且已经发送过订阅，则退订
				else if (value == 0 && originalProvision == 1 && Owner.SubscribePresenceOK)
				{
                    _owner.Owner.ContactList.AsyncSubscribePresence(false, this._owner, new AsyncBizOperation(), null);                  
				}
			}
		}

		// ******** 以下是静态方法 ********

		/// <summary>
		/// 指示该属性已被用户编辑过且与初始内容不同。
		/// </summary>
		public static bool HasPropertyUserSet<T>(ContactInfoItem<T> property, T defaultVal)
		{
			// True only when the item has user-set data and its OriginalValue differs from
			// defaultVal under Object.Equals. Example: a user-set name of "" checked against a
			// default of "" gives false, and "A" against "" gives true.
			if (!property.HasUserSetData)
			{
				return false;
			}

			return !(Object.Equals(property.UserSetData.OriginalValue, defaultVal));
		}

		// ******** 以下是实例方法 ********

		internal override void CommitProposedProperties(AsyncBizOperation op)
		{
			// The whole commit holds the instance lock. A request is built and sent only when at
			// least one profile field or the owner's OnlineNotify has a proposed value, so a call
			// with nothing staged does nothing.
			lock (this)
			{
				if (this.HasProposedProperty() || this._owner.OnlineNotify.HasProposedValue)
				{
					var req = _owner.Owner.CreateSipRequest("S");
					// Only Buddy, Galrotro and MobileBuddy contacts produce a body. Any other type
					// still sends the request, but with no event header or body.
					if (_owner.Type == ContactType.Buddy || _owner.Type == ContactType.Galrotro)
					{
						// Buddy-type contacts get a contacts/buddies/buddy body. The buddy element
						// carries the uri plus one attribute for each field that has a proposed
						// value, and fields without one are left out entirely.
						req.Message.AddHeader(new SipcEventHeader("SetBuddyInfo"));
						var bodyText = new StringWriter();
						XmlHelper.CreateXmlWriterForSipRequest(bodyText, null, delegate(XmlWriter writer, Object context)
						{
							writer.WriteStartElement("contacts");
							writer.WriteStartElement("buddies");
							writer.WriteStartElement("buddy");
							writer.WriteAttributeString("uri", this._owner.Uri.Raw);

							if (this.BirthDate.HasProposedValue)
							{
								// Dates go out as yyyy-MM-dd, and booleans go out as "1" or "0".
								// This matches the loaders, which treat only "1" as true.
								writer.WriteAttributeString("birth-date", this.BirthDate.UserSetData.ProposedValue.ToString("yyyy-MM-dd"));
							}
							if (this.BloodType.HasProposedValue)
							{
								writer.WriteAttributeString("blood-type", ((int)this.BloodType.UserSetData.ProposedValue).ToString());
							}
							if (this.Company.HasProposedValue)
							{
								writer.WriteAttributeString("company", this.Company.UserSetData.ProposedValue);
							}
							if (this.CompanyWebsite.HasProposedValue)
							{
								writer.WriteAttributeString("company-website", this.CompanyWebsite.UserSetData.ProposedValue);
							}
							if (this.HomePhone.HasProposedValue)
							{
								writer.WriteAttributeString("home-phone", this.HomePhone.UserSetData.ProposedValue);
							}
							if (this.IsBirthdayValid.HasProposedValue)
							{
								writer.WriteAttributeString("birthday-valid", this.IsBirthdayValid.UserSetData.ProposedValue ? "1" : "0");
							}
							if (this.JobTitle.HasProposedValue)
							{
								writer.WriteAttributeString("job-title", this.JobTitle.UserSetData.ProposedValue);
							}
							if (this.Name.HasProposedValue)
							{
								// The proposed name is sent as "local-name", the same attribute
								// LoadUserSetXmlNode reads back from the reply into Name's
								// user-set data.
								writer.WriteAttributeString("local-name", this.Name.UserSetData.ProposedValue);
							}
							if (this.Notes.HasProposedValue)
							{
								writer.WriteAttributeString("profile", this.Notes.UserSetData.ProposedValue);
							}
							if (this.OtherEmail.HasProposedValue)
							{
								writer.WriteAttributeString("other-email", this.OtherEmail.UserSetData.ProposedValue);
							}
							if (this.OtherPhone.HasProposedValue)
							{
								writer.WriteAttributeString("other-phone", this.OtherPhone.UserSetData.ProposedValue);
							}
							if (this.PersonalEmail.HasProposedValue)
							{
								writer.WriteAttributeString("personal-email", this.PersonalEmail.UserSetData.ProposedValue);
							}
							if (this.PrimaryEmail.HasProposedValue)
							{
								writer.WriteAttributeString("primary-email", this.PrimaryEmail.UserSetData.ProposedValue.ToString());
							}
							if (this.WorkEmail.HasProposedValue)
							{
								writer.WriteAttributeString("work-email", this.WorkEmail.UserSetData.ProposedValue);
							}
							if (this.WorkPhone.HasProposedValue)
							{
								writer.WriteAttributeString("work-phone", this.WorkPhone.UserSetData.ProposedValue);
							}
							// OnlineNotify belongs to the owning Contact, not to this property
							// store, but it is written into the same element.
							if (this._owner.OnlineNotify.HasProposedValue)
							{
								writer.WriteAttributeString("online-notify", this._owner.OnlineNotify.ProposedValue ? "1" : "0");
							}

							// The three end calls close buddy, buddies and contacts, in that
							// order.
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndElement();
						});
						// The body text is taken from the StringWriter before it is disposed. The
						// delegate has finished writing by this point, since the text is read
						// straight afterwards.
						req.Message.Body = bodyText.ToString();
						bodyText.Dispose();
					}
					else if (_owner.Type == ContactType.MobileBuddy)
					{
						// The mobile-buddy body has the same attributes as the buddy body plus
						// "city". It uses the mobile-buddies/mobile-buddy element names, which the
						// response handler also accepts.
						req.Message.AddHeader(new SipcEventHeader("SetMobileBuddyInfo"));
						var bodyText = new StringWriter();
						XmlHelper.CreateXmlWriterForSipRequest(bodyText, null, delegate(XmlWriter writer, Object context)
						{
							writer.WriteStartElement("contacts");
							writer.WriteStartElement("mobile-buddies");
							writer.WriteStartElement("mobile-buddy");
							writer.WriteAttributeString("uri", this._owner.Uri.Raw);

							if (this.BirthDate.HasProposedValue)
							{
								writer.WriteAttributeString("birth-date", this.BirthDate.UserSetData.ProposedValue.ToString("yyyy-MM-dd"));
							}
							if (this.BloodType.HasProposedValue)
							{
								writer.WriteAttributeString("blood-type", ((int)this.BloodType.UserSetData.ProposedValue).ToString());
							}
							if (this.City.HasProposedValue)
							{
								writer.WriteAttributeString("city", this.City.UserSetData.ProposedValue.ToString());
							}
							if (this.Company.HasProposedValue)
							{
								writer.WriteAttributeString("company", this.Company.UserSetData.ProposedValue);
							}
							if (this.CompanyWebsite.HasProposedValue)
							{
								writer.WriteAttributeString("company-website", this.CompanyWebsite.UserSetData.ProposedValue);
							}
							if (this.HomePhone.HasProposedValue)
							{
								writer.WriteAttributeString("home-phone", this.HomePhone.UserSetData.ProposedValue);
							}
							if (this.IsBirthdayValid.HasProposedValue)
							{
								writer.WriteAttributeString("birthday-valid", this.IsBirthdayValid.UserSetData.ProposedValue ? "1" : "0");
							}
							if (this.JobTitle.HasProposedValue)
							{
								writer.WriteAttributeString("job-title", this.JobTitle.UserSetData.ProposedValue);
							}
							if (this.Name.HasProposedValue)
							{
								writer.WriteAttributeString("local-name", this.Name.UserSetData.ProposedValue);
							}
							if (this.Notes.HasProposedValue)
							{
								writer.WriteAttributeString("profile", this.Notes.UserSetData.ProposedValue);
							}
							if (this.OtherPhone.HasProposedValue)
							{
								writer.WriteAttributeString("other-phone", this.OtherPhone.UserSetData.ProposedValue);
							}
							if (this.OtherEmail.HasProposedValue)
							{
								writer.WriteAttributeString("other-email", this.OtherEmail.UserSetData.ProposedValue);
							}
							if (this.PersonalEmail.HasProposedValue)
							{
								writer.WriteAttributeString("personal-email", this.PersonalEmail.UserSetData.ProposedValue);
							}
							if (this.PrimaryEmail.HasProposedValue)
							{
								writer.WriteAttributeString("primary-email", this.PrimaryEmail.UserSetData.ProposedValue.ToString());
							}
							if (this.WorkEmail.HasProposedValue)
							{
								writer.WriteAttributeString("work-email", this.WorkEmail.UserSetData.ProposedValue);
							}
							if (this.WorkPhone.HasProposedValue)
							{
								writer.WriteAttributeString("work-phone", this.WorkPhone.UserSetData.ProposedValue);
							}
							if (this._owner.OnlineNotify.HasProposedValue)
							{
								writer.WriteAttributeString("online-notify", this._owner.OnlineNotify.ProposedValue ? "1" : "0");
							}

							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndElement();
						});
						req.Message.Body = bodyText.ToString();
						bodyText.Dispose();
					}

					// The handler is attached before SendSipMessage, so a reply that arrives
					// quickly still reaches it.
					req.FinalResponseReceived += reqCommitChanges_FinalResponseReceived;
					ErrorHelper.HandleSendRequestErrorAndTimeout(req);
					_owner.Owner.SendSipMessage(req);

					// Proposed values are cleared right after sending rather than on success. Both
					// bodies have already been built from them, and a failed reply only raises
					// UpdateProfileFailed without restoring the staged edits.
					InnerResetProposedProperties();
				}
			}
		}

		/// <summary>
		/// Handles the reply to a commit. A null response is ignored, and a non-OK status of any
		/// code is logged and reported as UpdateProfileFailed.
		/// </summary>
		private void reqCommitChanges_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
		{
			var resp = e.Response;

			if (resp == null)
			{
				return;
			}

			if (!resp.IsOK)
			{
				LogHelper.LogReceivedSipMessage(resp);
				switch (resp.Message.StatusCode)
				{
					case 400:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
						break;
					case 404:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
						break;
					case 500:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
						break;
					default:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
						break;
				}
				return;
			}

			// XmlDocument.LoadXml throws on a body that is not well-formed XML, and no exception
			// handling is present here.
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(resp.Message.Body);

			// The lookup is relative to the document element, so the expected shape is
			// root/contacts/buddies/buddy or root/contacts/mobile-buddies/mobile-buddy. A reply
			// missing any level is logged and reported as a failure.
			XmlNode rootNode = xmlDoc.DocumentElement.SelectSingleNode("contacts");
			if (rootNode == null)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
				return;
			}

			XmlNode rootNode2;
			XmlNode itemNode = null;

			// A buddies element takes precedence. The mobile-buddies element is consulted only
			// when no buddies element exists.
			XmlNode node1 = rootNode.SelectSingleNode("buddies");
			if (node1 != null)
			{
				itemNode = node1.SelectSingleNode("buddy");
			}
			else if ((rootNode2 = rootNode.SelectSingleNode("mobile-buddies")) != null)
			{
				itemNode = rootNode2.SelectSingleNode("mobile-buddy");
			}

			if (itemNode == null)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
				return;
			}

			string uriStr;
			string contactSetVer;
			uriStr = XmlHelper.ReadXmlAttributeString(itemNode, "uri");
			// The reply's "uri" has to compare equal (CompareTo returns 0) to this contact's URI,
			// otherwise the reply is rejected and no data is loaded.
			if (this.OwnerUri.CompareTo(uriStr) != 0)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
				return;
			}
			// An empty version rejects the reply before any attribute is applied, so
			// UserSetVersion and the stored fields change together or not at all.
			contactSetVer = XmlHelper.ReadXmlAttributeString(itemNode, "version");
			if (contactSetVer.Length <= 0)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed));
				return;
			}

			// Attributes are applied first, then the version is stored, then the whole contact
			// list is saved. The saved list therefore holds the new data with its matching
			// version.
			this.LoadUserSetXmlNode(itemNode);

			this.UserSetVersion = contactSetVer;

			this.Owner.Owner.ContactList.SaveContactListXml();
		}

		/// <summary>
		/// Handles the reply carrying this contact's user-set data. The request's Context is cast
		/// to AsyncBizOperation, and that value is passed with every error raised; the cast throws
		/// if Context holds another type.
		/// </summary>
		internal void finalResponseReceived_GetLocalContactInfo(object sender, SipResponseReceivedEventArgs e)
		{
			var resp = e.Response;

			if (resp == null)
			{
				return;
			}

			var em = (AsyncBizOperation)resp.Request.Context;

			if (!resp.IsOK)
			{
				LogHelper.LogReceivedSipMessage(resp);
				switch (resp.Message.StatusCode)
				{
					case 400:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.GetUserSetContactInfoFailed), em);
						break;
					case 404:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.GetUserSetContactInfoFailed), em);
						break;
					case 500:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.GetUserSetContactInfoFailed), em);
						break;
					default:
						this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.GetUserSetContactInfoFailed), em);
						break;
				}
				return;
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(resp.Message.Body);

			XmlNode rootNode = xmlDoc.DocumentElement.SelectSingleNode("contacts");
			if (rootNode == null)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.GetUserSetContactInfoFailed), em);
				return;
			}

			// This reply uses a flat contacts/contact shape rather than the buddies or
			// mobile-buddies nesting of the commit reply.
			XmlNode itemNode = rootNode.SelectSingleNode("contact");
			if (itemNode == null)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed), em);
				return;
			}

			// Here the version is checked before the uri, the reverse of the commit handler.
			// Either check failing stops the load before any attribute is applied.
			string contactSetVer = XmlHelper.ReadXmlAttributeString(itemNode, "version");
			if (contactSetVer.Length <= 0)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.GetUserSetContactInfoFailed), em);
				return;
			}

			var uriStr = XmlHelper.ReadXmlAttributeString(itemNode, "uri");
			if (this.OwnerUri.CompareTo(uriStr) != 0)
			{
				LogHelper.LogReceivedSipMessage(resp);
				this._owner.Owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.ContactProfile.UpdateProfileFailed), em);
				return;
			}
			// As in the commit handler, attributes are applied first, then the version is stored,
			// then the contact list is saved.
			this.LoadUserSetXmlNode(itemNode);

			this.UserSetVersion = contactSetVer;

			this.Owner.Owner.ContactList.SaveContactListXml();
		}

		/// <summary>
		/// Lighter contact-set loader. It reads only provisioning, impresa, mobile-no, nickname,
		/// name and portrait-crc, and applies Name, MobileNo, DisplayName and Version once after
		/// the loop.
		/// </summary>
		internal void LoadContactSetXmlNode_Need(XmlNode personalNode, DownloadPortraitPriority priority)
		{
			if (personalNode == null)
			{
				return;
			}

			using (var suspender = new Suspender(this))
			{
				var mobileNo = string.Empty;
				// 处理部份为空时，需要用IicUri来生成昵称（手机号码）的情况。
				var name = string.Empty;

				// Attributes are handled in document order, and names not listed in the switch are
				// ignored.
				foreach (XmlAttribute attr in personalNode.Attributes)
				{
					switch (attr.Name)
					{
						case "provisioning":
							{
								int p;
								if (int.TryParse(attr.Value, out p))
								{
									this.Provision = p;
								}
								break;
							}
						case "impresa":
							// The mood phrase has its line breaks replaced by spaces before it is
							// stored on the owner's presence.
							this.Owner.Presence.MoodPhrase = StringHelper.ReplaceCrLfToSpace(attr.Value);
							break;
						case "mobile-no":
							mobileNo = attr.Value;
							break;
						case "nickname":
							if (string.Equals(StringTable.PersonalInfo.NicknameGuest, attr.Value))
							{ // Server会把游客的昵称改成Guest，这里让它保留在联系人列表中
								this.Nickname = this.Nickname.CloneWithContactSetValue(StringTable.PersonalInfo.NicknameGuest);
							}
							else
							{
								this.Nickname = this.Nickname.CloneWithContactSetValue(attr.Value);
							}
							break;
						case "name":
							if (string.Equals(StringTable.PersonalInfo.NicknameGuest, attr.Value))
							{ // Server会把游客的昵称改成Guest，这里让它保留在联系人列表中
								name = StringTable.PersonalInfo.NicknameGuest;
							}
							else
							{
								name = attr.Value;
							}
							break;
						case "portrait-crc":
							this.PortraitCrc = attr.Value;
							// PortraitCrc is stored before AsyncGetPortrait is called, and the
							// caller's priority is passed through.
							this.OwnerUser.PortraitDownloader.AsyncGetPortrait(this, priority);
							break;
					}
				}
				// 不知道为什么，有时 mobileNo 为空
				if (string.IsNullOrEmpty(mobileNo) && this.OwnerUri.Belongs(IicUriType.Tel))
				{
					this.MobileNo = this.OwnerUri.MobileNo;
				}
				else if (!string.IsNullOrEmpty(mobileNo) || string.IsNullOrEmpty(this.MobileNo))
				{
					this.MobileNo = mobileNo;
				}

				// This runs even when the node had no "name" attribute. In that case name is still
				// empty and Name's contact-set value is cleared.
				this.Name = this.Name.CloneWithContactSetValue(name);

				// DisplayName is recomputed only after Name and Nickname have both been applied.
				// Version is read last.
				this.UpdateDisplayName();
				this.Version = XmlHelper.ReadXmlAttributeString(personalNode, "version");
			}
		}

		/// <summary>
		/// Full contact-set loader in two phases. The contact-set values named in
		/// requestedProperties are reset first, and then the node's attributes are applied. A
		/// requested field missing from the node therefore ends up empty, while an unrequested
		/// missing field keeps its old value.
		/// </summary>
		internal void LoadContactSetXmlNode(XmlNode personalNode, DownloadPortraitPriority priority, string requestedProperties)
		{
			if (personalNode == null)
			{
				return;
			}

			using (var suspender = new Suspender(this))
			{
                // 读取请求的属性
                if (!string.IsNullOrEmpty(requestedProperties))
                {
					// "all" resets a fixed list of fields. Fields outside that list, such as
					// Nickname, Gender, City or Occupation, are never reset here, and MobileNo is
					// cleared only for Sip URIs.
					if (requestedProperties == "all")
					{
						if (OwnerUri.Belongs(IicUriType.Sip))
						{
							MobileNo = String.Empty;
						}

						Name = Name.CloneWithContactSetValue(String.Empty);
						BirthDate = BirthDate.CloneWithContactSetValue(PersonalInfoBase.NullBirthDate);
						IsBirthdayValid = IsBirthdayValid.CloneWithContactSetValue(false);
						WorkEmail = WorkEmail.CloneWithContactSetValue(String.Empty);
						PersonalEmail = PersonalEmail.CloneWithContactSetValue(String.Empty);
						OtherEmail = OtherEmail.CloneWithContactSetValue(String.Empty);
						PrimaryEmail = PrimaryEmail.CloneWithContactSetValue(0);
						HomePhone = HomePhone.CloneWithContactSetValue(String.Empty);
						WorkPhone = WorkPhone.CloneWithContactSetValue(String.Empty);
						OtherPhone = OtherPhone.CloneWithContactSetValue(String.Empty);
						Company = Company.CloneWithContactSetValue(String.Empty);
						CompanyWebsite = CompanyWebsite.CloneWithContactSetValue(String.Empty);
						JobTitle = JobTitle.CloneWithContactSetValue(String.Empty);
					}
					else
					{
						// The list is wrapped in semicolons so each Contains test matches whole
						// tokens. Example: "nickname;birth-date" becomes ";nickname;birth-date;",
						// which matches ";birth-date;" but not ";name;".
						if (!requestedProperties.StartsWith(";"))
						{
							requestedProperties = ";" + requestedProperties;
						}

						if (!requestedProperties.EndsWith(";"))
						{
							requestedProperties += ";";
						}

						if (requestedProperties.Contains(";name;"))
						{
							Name = Name.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";birth-date;"))
						{
							BirthDate = BirthDate.CloneWithContactSetValue(PersonalInfoBase.NullBirthDate);
						}
						if (requestedProperties.Contains(";birthday-valid;"))
						{
							IsBirthdayValid = IsBirthdayValid.CloneWithContactSetValue(false);
						}
						if (requestedProperties.Contains(";work-email;"))
						{
							WorkEmail = WorkEmail.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";personal-email;"))
						{
							PersonalEmail = PersonalEmail.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";other-email;"))
						{
							OtherEmail = OtherEmail.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";primary-email;"))
						{
							PrimaryEmail = PrimaryEmail.CloneWithContactSetValue(0);
						}
						if (requestedProperties.Contains(";home-phone;"))
						{
							HomePhone = HomePhone.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";work-phone;"))
						{
							WorkPhone = WorkPhone.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";other-phone;"))
						{
							OtherPhone = OtherPhone.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";company;"))
						{
							Company = Company.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";company-website;"))
						{
							CompanyWebsite = CompanyWebsite.CloneWithContactSetValue(String.Empty);
						}
						if (requestedProperties.Contains(";job-title;"))
						{
							JobTitle = JobTitle.CloneWithContactSetValue(String.Empty);
						}
					}
                }

                // 读取节点属性
                var mobileNo = string.Empty;
                // 处理部份为空时，需要用IicUri来生成昵称（手机号码）的情况。
                var name = string.Empty;
				// These locals hold parse results before they are wrapped in items. prov receives
				// the city code.
				var birthDate = PersonalInfoBase.NullBirthDate;
				var isBirthdayValid = false;
				short primaryEmail = 0;
				var occupation = 0;
				var prov = 0;

				// Unlike the lighter loader, each attribute is applied as it is met, so an
				// attribute missing from the node leaves the corresponding field as it was after
				// the reset phase.
				foreach (XmlAttribute attb in personalNode.Attributes)
                {
                    switch (attb.Name)
                    {
	                    case "provisioning":
		                    {
			                    int p;
			                    if (int.TryParse(attb.Value, out p))
			                    {
				                    this.Provision = p;
			                    }
			                    break;
		                    }
	                    case "nickname":
                            if (string.Equals(StringTable.PersonalInfo.NicknameGuest, attb.Value))
                            { // Server会把游客的昵称改成Guest，这里让它保留在联系人列表中
                                this.Nickname = this.Nickname.CloneWithContactSetValue(StringTable.PersonalInfo.NicknameGuest);
                            }
                            else
                            {
                                this.Nickname = this.Nickname.CloneWithContactSetValue(attb.Value);
                            }
                            // DisplayName is recomputed after each nickname or name attribute
                            // rather than once at the end, so it reflects whichever of the two was
                            // loaded last.
                            this.UpdateDisplayName();
                            break;
                        case "name":
                            if (string.Equals(StringTable.PersonalInfo.NicknameGuest, attb.Value))
                            { // Server会把游客的昵称改成Guest，这里让它保留在联系人列表中
                                name = StringTable.PersonalInfo.NicknameGuest;
                            }
                            else
                            {
                                name = attb.Value;
                            }
                            this.Name = this.Name.CloneWithContactSetValue(name);
                            this.UpdateDisplayName();
                            break;
                        case "mobile-no":
                            mobileNo = attb.Value;
                            // 不知道为什么，有时 mobileNo 为空
                            if (string.IsNullOrEmpty(mobileNo) && this.OwnerUri.Belongs(IicUriType.Tel))
                            {
                                this.MobileNo = this.OwnerUri.MobileNo;
                            }
                            else
                            {
                                this.MobileNo = mobileNo;
                            }
                            break;
                        case "impresa":
                            this.Owner.Presence.MoodPhrase = StringHelper.ReplaceCrLfToSpace(attb.Value);
                            break;
                        case "portrait-crc":
                            this.PortraitCrc = attb.Value;
                            this.OwnerUser.PortraitDownloader.AsyncGetPortrait(this, priority);
                            break;
                        case "gender":
                            this.Gender = EnumHelper.IntStrToEnum<Gender>(attb.Value);
                            break;
                        case "birth-date":
                            try
                            {
	                            // When parsing fails, TryParse leaves birthDate at
	                            // DateTime.MinValue, and that value is still stored as the
	                            // contact-set birth date.
	                            DateTime.TryParse(attb.Value, out birthDate);
	                            this.BirthDate = this.BirthDate.CloneWithContactSetValue(birthDate);
                            }
                            catch { }
                            break;
                        case "birthday-valid":
                            // Only the exact text "1" counts as true, so "true" or " 1" store
                            // false.
                            isBirthdayValid = (attb.Value == "1");
	                        this.IsBirthdayValid = this.IsBirthdayValid.CloneWithContactSetValue(isBirthdayValid);
                            break;
                        case "nation":
                            this.UserNationality = this.UserNationality.CloneWithContactSetValue(attb.Value);
                            break;
                        case "province":
                            this.Province = this.Province.CloneWithContactSetValue(attb.Value);
                            break;
                        case "city":
	                        // The city is stored only when the value parses as an int.
	                        if (int.TryParse(attb.Value, out prov))
	                        {
		                        this.City = this.City.CloneWithContactSetValue(prov);
	                        }
	                        break;
                        case "profile":
                            this.Notes = this.Notes.CloneWithContactSetValue(attb.Value);
                            break;
                        case "lunar-animal":
                            this.LunarAnimal = EnumHelper.IntStrToEnum<LunarAnimal>(attb.Value);
                            break;
                        case "horoscope":
                            this.Horoscope = EnumHelper.IntStrToEnum<Horoscope>(attb.Value);
                            break;
                        case "blood-type":
                            this.BloodType = this.BloodType.CloneWithContactSetValue(EnumHelper.IntStrToEnum<BloodType>(attb.Value));
                            break;
                        case "occupation":
	                        // The occupation is stored only when the value parses as an int.
	                        if (int.TryParse(attb.Value, out occupation))
							{
								this.Occupation = this.Occupation.CloneWithContactSetValue(occupation);
							}
	                        break;
                        case "home-phone":
                            this.HomePhone = this.HomePhone.CloneWithContactSetValue(attb.Value);
                            break;
						case "work-phone":
							this.WorkPhone = this.WorkPhone.CloneWithContactSetValue(attb.Value);
							break;
						case "other-phone":
							this.OtherPhone = this.OtherPhone.CloneWithContactSetValue(attb.Value);
							break;
	                    case "work-email":
	                        this.WorkEmail = this.WorkEmail.CloneWithContactSetValue(attb.Value);
	                        break;
	                    case "personal-email":
	                        this.PersonalEmail = this.PersonalEmail.CloneWithContactSetValue(attb.Value);
	                        break;
	                    case "other-email":
	                        this.OtherEmail = this.OtherEmail.CloneWithContactSetValue(attb.Value);
	                        break;
	                    case "primary-email":
		                    // When parsing fails, primaryEmail becomes 0 and that 0 is stored.
		                    short.TryParse(attb.Value, out primaryEmail);
		                    this.PrimaryEmail = this.PrimaryEmail.CloneWithContactSetValue(primaryEmail);
		                    break;
	                    case "company":
	                        this.Company = this.Company.CloneWithContactSetValue(attb.Value);
	                        break;
	                    case "company-website":
	                        this.CompanyWebsite = this.CompanyWebsite.CloneWithContactSetValue(attb.Value);
	                        break;
                        case "job-title":
	                        this.JobTitle = this.JobTitle.CloneWithContactSetValue(attb.Value);
	                        break;
					}
                }
				
                // The version is read after all attributes are applied, inside the same Suspender
                // scope.
                this.Version = XmlHelper.ReadXmlAttributeString(personalNode, "version");
            }
        }

		/// <summary>
		/// Reads only "score-level", and ScoreLevel changes only when the helper returns a value.
		/// </summary>
		internal void LoadContactSetXmlNode_Extended(XmlNode extendedNode)
		{
			if (extendedNode == null)
			{
				return;
			}

			int? s = XmlHelper.ReadXmlAttributeInt32(extendedNode, "score-level");
			if (s != null)
				ScoreLevel = s.Value;
        }


		/// <summary>
		/// Picks the first available of: the user-set name's OriginalValue, Nickname.Value,
		/// Name.Value, then text derived from the URI. Example: with user-set name "A" and nickname
		/// "B" the result is "A"; with no user-set name, an empty nickname and Name "C" it is "C".
		/// </summary>
		internal void UpdateDisplayName()
		{
			if (this.Name.HasUserSetData && string.IsNullOrEmpty(this.Name.UserSetData.OriginalValue) == false)
			{
				this.DisplayName = this.Name.UserSetData.OriginalValue;
			}
			else if (this.Nickname.Value.Length != 0)
			{
				this.DisplayName = this.Nickname.Value;
			}
			else if (this.Name.Value.Length != 0)
			{
				this.DisplayName = this.Name.Value;
			}
			else
			{
				this.DisplayName = GetDisplayNameFromUri(this.Owner.Uri);
			}
		}

		/// <summary>
		/// The first matching test wins: a Sip URI gives its Sid as text, a URI with the Tel flag
		/// bit gives its mobile number, and anything else gives uri.ToString().
		/// </summary>
		private static string GetDisplayNameFromUri(IicUri uri)
		{
			string displayName;
			if (uri.Belongs(IicUriType.Sip))
			{
				displayName = uri.Sid.ToString();
			}
			else if ((uri.Type & IicUriType.Tel) != 0)
			{
				displayName = uri.MobileNo;
			}
			else
			{
				displayName = uri.ToString();
			}
			return displayName;
		}

		/// <summary>
		/// Lighter user-set loader, limited to local-name, online-notify and mobile-no-userset.
		/// Values are trimmed, except online-notify, which tests the raw text, so " 1" gives false.
		/// </summary>
		internal void LoadUserSetXmlNode_Need(XmlNode node)
		{
			if (node == null)
			{
				return;
			}
			using (var suspender = new Suspender(this))
			{
				foreach (XmlAttribute attb in node.Attributes)
				{
					var value = attb.Value.Trim();
                    switch (attb.Name)
	                {
		                case "local-name":
			                // An empty trimmed local-name drops the user-set name entirely through
			                // CloneWithNoUserSetValue, and UpdateDisplayName then falls back to
			                // the nickname or the contact-set name.
			                if (value.Length <= 0)
			                {
				                this.Name = this.Name.CloneWithNoUserSetValue();
			                }
			                else
			                {
				                this.Name = this.Name.CloneWithUserSetValue(value, string.Empty);
			                }
			                break;

		                case "online-notify":
			                // A new ProposedData<bool> object replaces the owner's previous
			                // OnlineNotify object.
			                this._owner.OnlineNotify = new ProposedData<bool>(attb.Value == "1");
			                break;
		                case "mobile-no-userset":
			                this.MobileNoUserSet = value;
			                break;
	                }
				}
				this.UpdateDisplayName();
			}
		}

		/// <summary>
		/// Full user-set loader, also used on commit replies. For date, birthday flag, blood type,
		/// occupation and primary email, an empty trimmed value removes the user-set value and an
		/// unparsable date, occupation or primary email leaves the item unchanged. The text fields
		/// store the trimmed value even when it is empty.
		/// </summary>
		internal void LoadUserSetXmlNode(XmlNode node)
		{
			if (node == null)
			{
				return;
			}
			using (var suspender = new Suspender(this))
			{
				var occupation = 0;
				var primaryEmail = 0;

				foreach (XmlAttribute attb in node.Attributes)
				{
					var value = attb.Value.Trim();
                    switch (attb.Name)
	                {
		                case "local-name":
			                if (value.Length <= 0)
			                {
				                this.Name = this.Name.CloneWithNoUserSetValue();
			                }
			                else
			                {
				                this.Name = this.Name.CloneWithUserSetValue(value, string.Empty);
			                }
			                break;
		                case "online-notify":
			                // The raw, untrimmed attribute text is compared with "1" here, unlike
			                // the other cases, which use the trimmed value.
			                Owner.OnlineNotify = new ProposedData<bool>(attb.Value == "1");
			                break;
		                case "birth-date":
			                {
				                if (value.Length <= 0)
				                {
					                this.BirthDate = this.BirthDate.CloneWithNoUserSetValue();
				                }
				                else
				                {
					                try
					                {
						                DateTime birthDate;
						                // Only a successfully parsed date replaces the user-set
						                // birth date, so invalid text keeps the previous one.
						                if (DateTime.TryParse(value, out birthDate))
						                {
							                this.BirthDate = this.BirthDate.CloneWithUserSetValue(birthDate);
						                }
					                }
					                catch
					                {
					                }
				                }
				                break;
			                }
		                case "birthday-valid":
			                {
				                if (string.IsNullOrEmpty(value))
				                {
					                this.IsBirthdayValid = this.IsBirthdayValid.CloneWithNoUserSetValue();
				                }
				                else
				                {
					                // Any non-empty value other than "1" stores false as the
					                // user-set flag.
					                this.IsBirthdayValid = this.IsBirthdayValid.CloneWithUserSetValue(value == "1");
				                }
				                break;
			                }
		                case "nation":
			                this.UserNationality = this.UserNationality.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "profile":
			                this.Notes = this.Notes.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "blood-type":
			                {
				                if (value.Length <= 0)
				                {
					                this.BloodType = this.BloodType.CloneWithNoUserSetValue();
				                }
				                else
				                {
					                this.BloodType = this.BloodType.CloneWithUserSetValue(EnumHelper.IntStrToEnum<BloodType>(value));
				                }
				                break;
			                }
		                case "occupation":
			                {
				                if (value.Length <= 0)
				                {
					                this.Occupation = this.Occupation.CloneWithNoUserSetValue();
				                }
				                else if (int.TryParse(value, out occupation))
				                {
					                this.Occupation = this.Occupation.CloneWithUserSetValue(occupation);
				                }
				                break;
			                }
		                case "job-title":
			                this.JobTitle = this.JobTitle.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "home-phone":
			                this.HomePhone = this.HomePhone.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "work-phone":
			                this.WorkPhone = this.WorkPhone.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "other-phone":
			                this.OtherPhone = this.OtherPhone.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "work-email":
			                this.WorkEmail = this.WorkEmail.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "personal-email":
			                this.PersonalEmail = this.PersonalEmail.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "other-email":
			                this.OtherEmail = this.OtherEmail.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "primary-email":
			                {
				                if (value.Length <= 0)
				                {
					                this.PrimaryEmail = this.PrimaryEmail.CloneWithNoUserSetValue();
				                }
				                else if (int.TryParse(value, out primaryEmail))
				                {
					                this.PrimaryEmail = this.PrimaryEmail.CloneWithUserSetValue((short)primaryEmail);
				                }
				                break;
			                }
		                case "company":
			                this.Company = this.Company.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "company-website":
			                this.CompanyWebsite = this.CompanyWebsite.CloneWithUserSetValue(value, string.Empty);
			                break;
		                case "mobile-no-userset":
			                this.MobileNoUserSet = value;
			                break;
	                }
				}
				// DisplayName is recomputed once after all attributes, so a new or removed
				// local-name takes effect in the same call.
				this.UpdateDisplayName();
			}
		}

		/// <summary>
		/// Merges this profile into target without overwriting it. The source's SyncRoot is locked
		/// first and then the target's, and the target's changes happen inside a Suspender scope.
		/// </summary>
		public void CopyTo(ContactInfo target)
		{
			lock (this.SyncRoot)
			{
				lock (target.SyncRoot)
				{
					using (var suspender = new Suspender(target))
					{
						var changed = false;
						foreach (var pair in this.InnerData)
						{
							// Only keys the target lacks are added, so the target's existing
							// values always win. Example: source keys {name, city} and target keys
							// {name} add only city and set changed.
							if (target.InnerData.ContainsKey(pair.Key) == false)
							{
								((ICollection<KeyValuePair<string, object>>)target.InnerData).Add(pair);
								changed = true;
							}
						}

						// The portrait and its local CRC are copied every time, whether or not any
						// key was added.
						target.SetPortrait(this.Portrait, this.LocalPortraitCrc);

						// The user-set mobile number is copied only when the target has none and
						// the source has one.
						if (string.IsNullOrEmpty(target.MobileNoUserSet) && string.IsNullOrEmpty(this.MobileNoUserSet) == false)
						{
							target.MobileNoUserSet = this.MobileNoUserSet;
							changed = true;
						}

						// Both version strings are copied only when something was added. A target
						// that already had every key keeps its own versions.
						if (changed)
						{
							target.Version = this.Version;
							target.UserSetVersion = this.UserSetVersion;
						}
					}
				}
			}
		}
	}
}
