/*
 * Carries one user's profile data from an HTTP application event as plain settable properties on
 * top of HttpAppEventArgs. Whoever raises the event creates it with the parameterless constructor
 * and fills the properties one by one, and handlers then read them. No property checks or converts
 * its value, and none affects another, so each reads back exactly what was last assigned or its
 * field default.
 */
using System;
using Imps.Common;
using Imps.Client.Base.Comm;

namespace Imps.Client.Core
{
    public class ProfileRetrivedEventArgs : HttpAppEventArgs
    {
        private string _MoodPhrase = string.Empty;
        private string _Nickname = string.Empty;
        private string _Name = string.Empty;
        /// <summary>
        /// Defaults to Gender.Male, so a profile whose gender is never assigned reads as male
        /// rather than unknown.
        /// </summary>
        private Gender _Gender = Gender.Male;
        /// <summary>
        /// Null means no birth date was set; it is stored apart from _birthDateValid and neither
        /// setter updates the other, so a date can be present while BirthDateValid stays false.
        /// </summary>
        private DateTime? _BirthDate = null;
        private bool _birthDateValid = false;
        private string _Notes = string.Empty;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value, default(BloodType).
        /// </summary>
        private BloodType _BloodType;
        private string _JobTitle = string.Empty;
        private string _HomePhone = string.Empty;
        private string _WorkPhone = string.Empty;
        private string _OtherPhone = string.Empty;
        private string _WorkEmail = string.Empty;
        private string _PersonalEmail = string.Empty;
        private string _OtherEmail = string.Empty;
        /// <summary>
        /// Selects which of the three email strings counts as primary; it starts at PersonalEmail
        /// even while PersonalEmail is empty.
        /// </summary>
        private EmailUseType _PrimaryEmail = EmailUseType.PersonalEmail;
        private string _Company = string.Empty;
        private string _CompanyWebsite = string.Empty;
        private string _PortraitCrc = string.Empty;


        public ProfileRetrivedEventArgs() { }

        /// <summary>
        /// Tells whether BirthDate should be trusted; it must be set explicitly, because assigning
        /// BirthDate leaves it unchanged.
        /// </summary>
        public bool BirthDateValid
        {
            get
            {
                return _birthDateValid;
            }
            set
            {
                _birthDateValid = value;
            }
        }

        /// <summary>
        /// The string setters accept null, so the empty-string defaults hold only until a caller
        /// assigns null.
        /// </summary>
        public string MoodPhrase
        {
            get { return _MoodPhrase; }
            set { _MoodPhrase = value; }
        }

        public string Nickname
        {
            get { return _Nickname; }
            set { _Nickname = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public Gender Gender
        {
            get { return _Gender; }
            set { _Gender = value; }
        }

        public DateTime? BirthDate
        {
            get { return _BirthDate; }
            set { _BirthDate = value; }
        }

        public string Notes
        {
            get { return _Notes; }
            set { _Notes = value; }
        }

        public BloodType BloodType
        {
            get { return _BloodType; }
            set { _BloodType = value; }
        }

        public string JobTitle
        {
            get { return _JobTitle; }
            set { _JobTitle = value; }
        }

        public string HomePhone
        {
            get { return _HomePhone; }
            set { _HomePhone = value; }
        }

        public string WorkPhone
        {
            get { return _WorkPhone; }
            set { _WorkPhone = value; }
        }

        public string OtherPhone
        {
            get { return _OtherPhone; }
            set { _OtherPhone = value; }
        }

        public string WorkEmail
        {
            get { return _WorkEmail; }
            set { _WorkEmail = value; }
        }

        public string PersonalEmail
        {
            get { return _PersonalEmail; }
            set { _PersonalEmail = value; }
        }

        public string OtherEmail
        {
            get { return _OtherEmail; }
            set { _OtherEmail = value; }
        }

        public EmailUseType PrimaryEmail
        {
            get { return _PrimaryEmail; }
            set { _PrimaryEmail = value; }
        }

        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }

        public string CompanyWebsite
        {
            get { return _CompanyWebsite; }
            set { _CompanyWebsite = value; }
        }

        /// <summary>
        /// Kept as text rather than a number, so the value passes through in whatever form it was
        /// assigned; empty until set.
        /// </summary>
        public string PortraitCrc
        {
            get { return _PortraitCrc; }
            set { _PortraitCrc = value; }
        }


    }
}
