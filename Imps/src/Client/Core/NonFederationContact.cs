/*
 * Abstract contact whose mobile number and display name are read from the base class's
 * PersonalInfo on every access, and which also holds two settable strings with no checks. Setting
 * the display name writes into PersonalInfo.Name, then asks PersonalInfo to update its display
 * name.
 */
namespace Imps.Client.Core
{
    public abstract class NonFederationContact : Contact
    {
        /// <summary>
        /// Backing fields for CrbtToBuddy and CrbtToMe; any value, including null, is stored as
        /// given.
        /// </summary>
        private string _crbtToBuddy;
        private string _crbtToMe;

        public NonFederationContact(User owner, string uri)
            : base(owner, uri)
        {

        }

        public NonFederationContact(User owner, string uri, bool getInfo)
            : base(owner, uri, getInfo)
        {

        }

        /// <summary>
        /// Get the Mobile No from the base class's  PersonalInfo.MobileNo
        /// </summary>
        public string MobileNo
        {
            get
            {
                return this.PersonalInfo.MobileNo;
            }

        }

        public string CrbtToBuddy
        {
            get { return _crbtToBuddy; }
            set { _crbtToBuddy = value; }
        }

        public string CrbtToMe
        {
            get { return _crbtToMe; }
            set { _crbtToMe = value; }
        }

        /// <summary>
        /// Get the DisplayName from the base class's  PersonalInfo.DisplayName
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return this.PersonalInfo.DisplayName;
            }

            internal set
            {
                // Replaces Name with a clone built by CloneWithUserSetValue from the new value and
                // an empty string, rather than editing the existing Name.
                PersonalInfo.Name = PersonalInfo.Name.CloneWithUserSetValue(value, string.Empty);
                // Runs after Name is replaced, since the getter reads PersonalInfo.DisplayName
                // rather than Name.
                PersonalInfo.UpdateDisplayName();
            }
        }
    }
}
