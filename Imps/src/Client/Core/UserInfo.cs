/*
 * Holds the signed-in user's own profile and keeps it in step with the server and a local cache.
 * Each field is a ProposedData read and written through the base class under its protocol
 * attribute name, the same names the loader, the cache writer and the commit body use. At login,
 * cached personal and service XML is loaded and then a GetPersonalInfo request is sent. The
 * response handler reloads and re-caches only the sections whose version changed. Edits are made
 * as proposals, sent with SetPersonalInfo, and cleared locally once the request body is built;
 * SyncRoot guards loading, saving and committing.
 */
using System;
using System.IO;
using System.Xml;

using Imps.Client.Base;
using Imps.Common;
using Imps.Utils;
using System.Diagnostics.CodeAnalysis;

namespace Imps.Client.Core
{
	public class UserInfo : PersonalInfoBase
	{
		/// <summary>
		/// The user this profile belongs to; it supplies the URI, SIP requests, persistence,
		/// configuration and score info.
		/// </summary>
		User _owner;
		string _currentPortraitFileName;

		internal UserInfo( User owner )
		{
			_owner = owner;
		}

		/// <summary>
		/// 宿主用户
		/// </summary>
		public User Owner
		{
			get { return _owner; }
		}

		protected override IicUri OwnerUri
		{
			get { return _owner.Uri; }
		}

		protected override User OwnerUser
		{
			get { return _owner; }
		}

		public string CurrentPortraitFileName
		{
			get { return _currentPortraitFileName; }
			set { _currentPortraitFileName = value; }
		}

		public override Gender InnerGender
		{
			// Goes through the implicit conversion of the ProposedData, so this is the pending
			// gender when one is proposed and the loaded one otherwise.
			get { return (Gender)Gender; }
		}

		public string DisplayName
		{
			get
			{
				// Name converts to its current string, and a null or empty name falls back to the
				// nickname.
				string name = Name;
				if ( string.IsNullOrEmpty( name ) )
					name = Nickname;
				return name;
			}
		}

		/// <summary>
		/// 姓名
		/// </summary>
		public ProposedData<string> Name
		{
			// The key string is also the XML attribute name used when loading, caching and
			// committing this field.
			get { return InnerGetPropertyValue<ProposedData<string>>( "name" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "name", value ); }
		}

		/// <summary>
		/// 昵称
		/// </summary>
		public ProposedData<string> Nickname
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "nickname" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "nickname", value ); }
		}

		/// <summary>
		/// 心情短语
		/// </summary>
		internal ProposedData<string> MoodPhrase
		{
			// Stored under impresa. The private setter means only the loader in this class
			// replaces it.
			get { return InnerGetPropertyValue<ProposedData<string>>( "impresa" ); }
			private set { InnerSetPropertyValue<ProposedData<string>>( "impresa", value ); }
		}

		/// <summary>
		/// 性别
		/// </summary>
		public ProposedData<Gender> Gender
		{
			get { return InnerGetPropertyValue<ProposedData<Gender>>( "gender" ); }
			internal set { InnerSetPropertyValue<ProposedData<Gender>>( "gender", value ); }
		}

		/// <summary>
		/// 生日
		/// </summary>
		public ProposedData<DateTime> BirthDate
		{
			// Only this getter supplies a fallback, a ProposedData holding NullBirthDate, used
			// when nothing is stored under birth-date.
			get { return InnerGetPropertyValue<ProposedData<DateTime>>( "birth-date", new ProposedData<DateTime>( NullBirthDate ) ); }
			internal set { InnerSetPropertyValue<ProposedData<DateTime>>( "birth-date", value ); }
		}

		/// <summary>
		/// 生日是否可信
		/// </summary>
		public ProposedData<bool> IsBirthdayValid
		{
			get { return InnerGetPropertyValue<ProposedData<bool>>( "birthday-valid" ); }
			internal set { InnerSetPropertyValue<ProposedData<bool>>( "birthday-valid", value ); }
		}

		public int Age
		{
			get
			{
				var bd = BirthDate;
				// Returns 0 when the birth date is missing or not later than NullBirthDate;
				// otherwise the age is computed against server time rather than the local clock.
				if ( bd == null || bd.Value <= NullBirthDate )
					return 0;

				return ImpsHelper.BirthdayToAge( bd.Value, User.ServerTime );
			}
		}

		/// <summary>
		/// 国籍
		/// </summary>
		public ProposedData<string> UserNationality
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "nation" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "nation", value ); }
		}

		/// <summary>
		/// 居住省份
		/// </summary>
		public ProposedData<string> Province
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "province" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "province", value ); }
		}

		/// <summary>
		/// 居住城市
		/// </summary>
		public ProposedData<int> City
		{
			get { return InnerGetPropertyValue<ProposedData<int>>( "city" ); }
			internal set { InnerSetPropertyValue<ProposedData<int>>( "city", value ); }
		}

		/// <summary>
		/// 属相
		/// </summary>
		[SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "end with Animal, no problem" )]
		public ProposedData<LunarAnimal> LunarAnimal
		{
			get { return InnerGetPropertyValue<ProposedData<LunarAnimal>>( "lunar-animal" ); }
			internal set { InnerSetPropertyValue<ProposedData<LunarAnimal>>( "lunar-animal", value ); }
		}

		/// <summary>
		/// 星座
		/// </summary>
		public ProposedData<Horoscope> Horoscope
		{
			get { return InnerGetPropertyValue<ProposedData<Horoscope>>( "horoscope" ); }
			internal set { InnerSetPropertyValue<ProposedData<Horoscope>>( "horoscope", value ); }
		}

		/// <summary>
		/// 血型
		/// </summary>
		public ProposedData<BloodType> BloodType
		{
			get { return InnerGetPropertyValue<ProposedData<BloodType>>( "blood-type" ); }
			internal set { InnerSetPropertyValue<ProposedData<BloodType>>( "blood-type", value ); }
		}
		
		/// <summary>
		/// 住宅电话
		/// </summary>
		public ProposedData<string> HomePhone
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "home-phone" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "home-phone", value ); }
		}

		/// <summary>
		/// 单位电话
		/// </summary>
		public ProposedData<string> WorkPhone
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "work-phone" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "work-phone", value ); }
		}

		/// <summary>
		/// 其他电话
		/// </summary>
		public ProposedData<string> OtherPhone
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "other-phone" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "other-phone", value ); }
		}


		/// <summary>
		/// 个人邮箱
		/// </summary>
		public ProposedData<string> PersonalEmail
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "personal-email" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "personal-email", value ); }
		}

		/// <summary>
		/// 单位邮箱
		/// </summary>
		public ProposedData<string> WorkEmail
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "work-email" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "work-email", value ); }
		}

		/// <summary>
		/// 其他邮箱
		/// </summary>
		public ProposedData<string> OtherEmail
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "other-email" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "other-email", value ); }
		}

		/// <summary>
		/// 常用邮箱
		/// </summary>
		public ProposedData<short> PrimaryEmail
		{
			get { return InnerGetPropertyValue<ProposedData<short>>( "primary-email" ); }
			internal set { InnerSetPropertyValue<ProposedData<short>>( "primary-email", value ); }
		}

		/// <summary>
		/// 公司名称
		/// </summary>
		public ProposedData<string> Company
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "company" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "company", value ); }
		}

		/// <summary>
		/// 公司网址
		/// </summary>
		public ProposedData<string> CompanyWebsite
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "company-website" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "company-website", value ); }
		}

		/// <summary>
		/// 职位
		/// </summary>
		public ProposedData<string> JobTitle
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "job-title" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "job-title", value ); }
		}

		/// <summary>
		/// 职业
		/// </summary>
		public ProposedData<int> Occupation
		{
			get { return InnerGetPropertyValue<ProposedData<int>>( "occupation" ); }
			internal set { InnerSetPropertyValue<ProposedData<int>>( "occupation", value ); }
		}

		/// <summary>
		/// 兴趣
		/// </summary>
		public ProposedData<int> Interest
		{
			get { return InnerGetPropertyValue<ProposedData<int>>( "interest" ); }
			internal set { InnerSetPropertyValue<ProposedData<int>>( "interest", value ); }
		}
		
		/// <summary>
		/// 个人描述
		/// </summary>
		public ProposedData<string> Notes
		{
			get { return InnerGetPropertyValue<ProposedData<string>>( "profile" ); }
			internal set { InnerSetPropertyValue<ProposedData<string>>( "profile", value ); }
		}

		internal override void CommitProposedProperties( AsyncBizOperation op )
		{
			SipRequest req;
			// Building the body and clearing proposals happen under one lock, so no edit can land
			// between the two steps; the send itself happens outside the lock.
			lock ( SyncRoot )
			{
				// When nothing is pending, no request is sent and no response handler is attached.
				if ( !HasProposedProperty() )
					return;

				// A new non-empty mood phrase is also added to the user's saved phrase list before
				// it goes to the server.
				if(MoodPhrase.HasProposedValue && !string.IsNullOrEmpty(MoodPhrase.ProposedValue))
				{
					OwnerUser.Configuration.UserSetting.MoodPhrases.Add(MoodPhrase.ProposedValue);
				}

				// 提交到服务器
				req = OwnerUser.CreateSipRequest( "S" );
				req.Message.AddHeader( new Imps.Base.Sipc.SipcEventHeader( "SetPersonalInfo" ) );
				req.Context = op;
				req.Message.Body = CommitProposedString();
				// Runs after the body has been captured, because CommitProposedString builds the
				// body from the pending proposals.
				InnerResetProposedProperties();
			}

			// The reply goes to the same handler as GetPersonalInfo, so any personal, services or
			// config section it carries is applied in the same way.
			req.FinalResponseReceived += RetrieveInfo_FinalResponseReceived;

			// Set up before sending so that errors and timeouts on this request are handled.
			ErrorHelper.HandleSendRequestErrorAndTimeout( req );

			OwnerUser.SendSipMessage( req );
		}

		internal string CommitProposedString()
		{
			StringWriter writer = new StringWriter();

			XmlHelper.CreateXmlWriterForSipRequest( writer, null, (w, context) =>
				{
					w.WriteStartElement( "personal" );

					// Keys whose first character is uppercase are skipped, so only the other keys
					// can become attributes.
					foreach ( string key in InnerData.Keys )
					{
						if ( char.IsUpper( key[0] ) )
							continue;
						object val = this[key];

						var canProposed = val as IDataCanProposed;
						// Only fields with a real pending change are written, e.g. a new nickname
						// alone produces a personal element with a single nickname attribute.
						if ( canProposed != null && canProposed.HasProposedValue )
						{
							object proposedVal = canProposed.ProposedValue;

							string valStr;

							if ( proposedVal is Enum )
							{
								// Enums are sent as their integer value, e.g. an enum value 2
								// becomes "2"; unboxing to int requires an int-based enum.
								int intVal = ( int )proposedVal;
								valStr = intVal.ToString();
							}
							else if ( proposedVal is bool )
							{
								// Booleans become "1" or "0", which matches how the loader reads
								// birthday-valid.
								valStr = ( bool )proposedVal ? "1" : "0";
							}
							else if ( proposedVal is DateTime )
							{
								// Dates are sent in year-month-day form, and the time of day is
								// dropped.
								valStr = ( (DateTime)proposedVal ).ToString( "yyyy-MM-dd" );
							}
							else
							{
								valStr = proposedVal.ToString();
							}
							w.WriteAttributeString( key, valStr );
						}
					}

					w.WriteEndElement();
				} );

			string clientInfoVersion = writer.ToString();
			return clientInfoVersion;
		}

		internal bool AsyncDoLogin( AsyncBizOperation op )
		{
			// The cached profile and services are loaded first, so Version and the service version
			// are known before the request that reports them is built.
			OwnerUser.PersistentManager.LoadUserInfo(LoadPersonalXmlNode);
			OwnerUser.PersistentManager.LoadSubscribedServiceInfos(OwnerUser.LoadServicesNode);
			// Always returns true; the server reply completes the operation through
			// RetrieveInfo_FinalResponseReceived.
			AsyncRetrieve( op );

			return true;
		}

		internal void LoadPersonalXmlNode( XmlNode personalNode )
		{
			// A missing node, or one without attributes, leaves the current data untouched,
			// including Version.
			if ( personalNode == null || personalNode.Attributes.Count == 0 )
				return;

			lock ( SyncRoot )
			{
				// The Suspender scope covers every attribute and the final Version read, and it is
				// disposed even if one of them throws.
				using ( Suspender susp = new Suspender( this ) )
				{
					foreach ( XmlAttribute attr in personalNode.Attributes )
					{
						switch ( attr.Name)
						{
							case "mobile-no":
								// An existing mobile number is kept; continue moves on to the next
								// attribute.
								if (!string.IsNullOrEmpty(MobileNo)) continue;
								MobileNo = attr.Value;
								break;

							case "impresa":
								// Line breaks in the mood phrase become spaces. Each field is
								// replaced by a new ProposedData built from the attribute, so any
								// pending proposal for that field is discarded.
								MoodPhrase = (ProposedData<string>)StringHelper.ReplaceCrLfToSpace( attr.Value );
								break;

							case "nickname":
								Nickname = (ProposedData<string>)attr.Value;
								break;

							case "name":
								Name = (ProposedData<string>)attr.Value;
								break;

							case "gender":
								Gender = (ProposedData<Gender>)EnumHelper.IntStrToEnum<Gender>( attr.Value );
								// When no portrait CRC is known, the portrait is reset after the
								// gender is set. A portrait-crc attribute that comes later in the
								// same node has not yet been applied at this point.
								if ( PortraitHelper.IsCrcEmpty( PortraitCrc ) )
								{
									SetPortrait( null, String.Empty );
								}
								break;

							case "birth-date":
							   DateTime temp;
								try
								{
									// An unparsable date falls back to NullBirthDate, which Age
									// treats as no birthday.
									if ( !DateTime.TryParse( attr.Value, out temp ) )
										temp = NullBirthDate;
								}
								catch
								{
									temp = NullBirthDate;
								}
								BirthDate = (ProposedData<DateTime>)temp;
								break;

							case "birthday-valid":
								// Only the exact string "1" means true; anything else, including
								// "true", gives false.
								IsBirthdayValid = (ProposedData<bool>)( attr.Value == "1" );
								break;

							case "nation":
								UserNationality = (ProposedData<string>)attr.Value;
								break;

							case "province":
								Province = (ProposedData<string>)attr.Value;
								break;
							
							case "city":
								int cityCode;
								// A failed parse leaves cityCode at 0, so bad input stores city 0;
								// occupation is handled the same way.
								int.TryParse( attr.Value, out cityCode );
								City = (ProposedData<int>)cityCode;
								break;

							case "profile":
								Notes = (ProposedData<string>)attr.Value;
								break;

							case "lunar-animal":
								LunarAnimal = (ProposedData<LunarAnimal>)EnumHelper.IntStrToEnum<LunarAnimal>( attr.Value );
								break;

							case "horoscope":
								Horoscope = (ProposedData<Horoscope>)EnumHelper.IntStrToEnum<Horoscope>( attr.Value );
								break;
							
							case "blood-type":
								BloodType = (ProposedData<BloodType>)EnumHelper.IntStrToEnum<BloodType>( attr.Value );
								break;

							case "occupation":
								int code;
								int.TryParse( attr.Value, out code );
								Occupation = (ProposedData<int>)code;
								break;

							case "portrait-crc":
								// Setting the CRC also queues a portrait download for this profile
								// at maximum priority.
								PortraitCrc = attr.Value;
								//下载最新的个人头像
								OwnerUser.PortraitDownloader.AsyncGetPortrait( this, DownloadPortraitPriority.Max );
								break;

							case "job-title":
								JobTitle = (ProposedData<string>)attr.Value;
								break;

							case "home-phone":
								HomePhone = (ProposedData<string>)attr.Value;
								break;

							case "work-phone":
								WorkPhone = (ProposedData<string>)attr.Value;
								break;

							case "other-phone":
								OtherPhone = (ProposedData<string>)attr.Value;
								break;

							case "work-email":
								WorkEmail = (ProposedData<string>)attr.Value;
								break;

							case "personal-email":
								PersonalEmail = (ProposedData<string>)attr.Value;
								break;

							case "other-email":
								OtherEmail = (ProposedData<string>)attr.Value;
								break;

							case "primary-email":
								int code4;
								int.TryParse( attr.Value, out code4 );
								// Parsed as an int and then narrowed to short without a range
								// check, e.g. 65537 becomes 1.
								PrimaryEmail = (ProposedData<short>)(short)code4;
								break;

							case "company":
								Company = (ProposedData<string>)attr.Value;
								break;

							case "company-website":
								CompanyWebsite = (ProposedData<string>)attr.Value;
								break;

							case "score-save-date":
								try
								{
									// An unparsable save date falls back to a fixed early date.
									// The score values go straight into the owner's ScoreInfo
									// fields rather than into a ProposedData.
									if (!DateTime.TryParse(attr.Value, out temp))
										temp = new DateTime(1900, 1, 1);
								}
								catch
								{
									temp = new DateTime(1900, 1, 1);
								}
								Owner.ScoreInfo._saveDate = temp;
								break;

							case "level-score":
								int code2;
								int.TryParse(attr.Value, out code2);
								Owner.ScoreInfo._levelScore = code2;
								break;

							case "level":
								int code3;
								int.TryParse(attr.Value, out code3);
								Owner.ScoreInfo._scoreLevel = code3;
								break;

							case "value":
								int code1;
								int.TryParse(attr.Value, out code1);
								Owner.ScoreInfo._scoreVale = code1;
								break;
						}
					}

					// Version is read after all the fields. SaveToXmlNode checks it, and the
					// request builder and the response handler compare against it.
					Version = XmlHelper.ReadXmlAttributeString( personalNode, "version", true );
				}
			}
		}

		internal void SaveToXmlNode( XmlNode node )
		{
			if ( node == null )
				return;

			lock ( SyncRoot )
			{
				// An empty Version means no profile has been loaded, so nothing is written.
				if ( string.IsNullOrEmpty( Version ) )
				{
					// 个人信息没拿到不用保存
					return;
				}

				XmlHelper.SetNodeAttribute( node, "version", Version );
				XmlHelper.SetNodeAttribute( node, "mobile-no", MobileNo );
				// Only original values are cached and pending proposals never are, so uncommitted
				// edits are not persisted.
				XmlHelper.SetNodeAttribute( node, "nickname", Nickname.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "name", Name.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "gender", (int)Gender.OriginalValue );
				// Written in the same year-month-day form that the loader parses back, including
				// the NullBirthDate fallback.
				XmlHelper.SetNodeAttribute( node, "birth-date", BirthDate.OriginalValue.ToString( "yyyy-MM-dd" ) );
				XmlHelper.SetNodeAttributeBool(node, "birthday-valid", IsBirthdayValid.OriginalValue);
				XmlHelper.SetNodeAttribute( node, "nation", UserNationality.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "province", Province.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "city", City.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "impresa", MoodPhrase.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "profile", Notes.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "lunar-animal", (int)LunarAnimal.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "horoscope", (int)Horoscope.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "blood-type", (int)BloodType.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "occupation", Occupation.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "portrait-crc", PortraitCrc );
				XmlHelper.SetNodeAttribute( node, "job-title", JobTitle.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "home-phone", HomePhone.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "work-phone", WorkPhone.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "other-phone", OtherPhone.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "personal-email", PersonalEmail.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "work-email", WorkEmail.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "other-email", OtherEmail.OriginalValue );
				XmlHelper.SetNodeAttributeInt32( node, "primary-email", PrimaryEmail.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "company", Company.OriginalValue );
				XmlHelper.SetNodeAttribute( node, "company-website", CompanyWebsite.OriginalValue );
				// Each score attribute is written only when non-zero, so a zero score sets
				// nothing; the save date is always written.
				if (_owner.ScoreInfo.ScoreValue != 0)
				{
					XmlHelper.SetNodeAttribute(node, "value", _owner.ScoreInfo.ScoreValue.ToString());
				}
				if (_owner.ScoreInfo.ScoreLevel != 0)
				{
					XmlHelper.SetNodeAttribute(node, "level", _owner.ScoreInfo.ScoreLevel.ToString());
				}
				if (_owner.ScoreInfo.LevelScore != 0 )
				{
					XmlHelper.SetNodeAttribute(node, "level-score", _owner.ScoreInfo.LevelScore.ToString());
				}
				XmlHelper.SetNodeAttribute(node, "score-save-date", _owner.ScoreInfo.CacheSaveDate.ToString());
			}
		}

		void AsyncRetrieve( AsyncBizOperation op )
		{
			var req = OwnerUser.CreateSipRequest( "S" );
			req.Message.AddHeader( new Imps.Base.Sipc.SipcEventHeader( "GetPersonalInfo" ) );
			StringWriter writer = new StringWriter();

			XmlHelper.CreateXmlWriterForSipRequest( writer, null, ( w, c ) =>
				{
					w.WriteStartElement( "personal" );
					// The personal version is included only once a non-empty one is known.
					if ( Version.Length > 0 )
						w.WriteAttributeString( "version", Version );
					// One request asks for all attributes of the personal, services, config and
					// mobile-device sections.
					w.WriteAttributeString( "attributes", "all" );
					w.WriteEndElement();

					w.WriteStartElement( "services" );
					w.WriteAttributeString( "version", OwnerUser.ServiceVersion );
					w.WriteAttributeString( "attributes", "all" );
					w.WriteEndElement();

					w.WriteStartElement( "config" );
					w.WriteAttributeString( "version", OwnerUser.Configuration.UserSetting.CfgVersion.ToString() );
					w.WriteAttributeString( "attributes", "all" );
					w.WriteEndElement();

					w.WriteStartElement("mobile-device");
					w.WriteAttributeString("attributes", "all");
					w.WriteEndElement();
				} );
			req.Message.Body = writer.ToString();

			ErrorHelper.HandleSendRequestErrorAndTimeout( req );

			// Context carries the operation to the handler, which reads it back from the
			// response's request.
			req.Context = op;
			req.FinalResponseReceived += RetrieveInfo_FinalResponseReceived;
		   	OwnerUser.SendSipMessage( req );
		}

		internal void RetrieveInfo_FinalResponseReceived( object sender, SipResponseReceivedEventArgs e )
		{
			PersistentDelegate savePersionalInfo = null;
			// op is null when the request context isn't an AsyncBizOperation, and it is still
			// passed on at the end.
			var op = e.Response.Request.Context as AsyncBizOperation;
			try
			{
				// An empty body skips parsing but still reports the response to the operation.
				string body = e.Response.Message.Body.Trim();
				if ( body.Length > 0 )
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml( body );

					foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
					{
						switch ( node.Name )
						{
							case "config":
								// The config branch passes the whole root element, not just this
								// node.
								OwnerUser.Configuration.LoadUserSetting( doc.DocumentElement );
								break;

							case "services":
								if ( node.Attributes.Count > 0 )
								{
									string version = XmlHelper.ReadXmlAttributeString( node, "version", true );
									// Services are reloaded and re-cached only when the version
									// differs, e.g. a cached version 5 and a reply version 6.
									if ( version != OwnerUser.ServiceVersion )
									{
										OwnerUser.LoadServicesNode( node );
										OwnerUser.ServiceVersion = version;
										// The save delegate is built at most once per response; it
										// writes the new service version and the serialised
										// service list into the cached node.
										if(savePersionalInfo == null)
										{
											savePersionalInfo = delegate( XmlNode n )
											{
												XmlHelper.SetNodeAttribute( n, "version", OwnerUser.ServiceVersion );
												n.InnerXml = OwnerUser.ToServiceNodeXml();
											};
										}

										OwnerUser.PersistentManager.SaveSubscribedServiceInfos(savePersionalInfo);
									}
								}
								break;

							case "personal":
								if ( node.Attributes.Count > 0 )
								{
									string version = XmlHelper.ReadXmlAttributeString( node, "version", true );
									// The personal section is reloaded and the cache rewritten
									// through SaveToXmlNode only when its version changed; an
									// equal version keeps the data already loaded from the cache.
									if ( version != this.Version )
									{
										LoadPersonalXmlNode( node );
										OwnerUser.PersistentManager.SaveUserInfo( SaveToXmlNode );
									}
								}
								break;

							default:
								break;
						}
					}
				}

				// Skipped when parsing throws, because the exception goes to ErrorHelper instead.
				User.TryCallReceiveMessageOnOp( op );
			}
			catch ( Exception ex )
			{
				ErrorHelper.HandleException( ex );
			}
		}
	}
}
