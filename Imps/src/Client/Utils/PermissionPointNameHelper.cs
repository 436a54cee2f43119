/*
 * Converts PermissionPointName values to lowercase string names and back. Both directions use one
 * set of constants, so the two switches agree on every name.
 */
using Imps.Common.Permission;

namespace Imps.Client.Utils
{
    public static class PermissionPointNameHelper
    {
        #region [ Name Define ]

        private const string IDENTITY = "identity";
        private const string PHONE = "phone";
        private const string EMAIL = "email";
        private const string BIRTHDAY = "birthday";
        private const string BUSINESS = "business";
        private const string CONTACT = "contact";
        private const string BUDDY = "buddy";
        private const string IVR = "ivr";
        private const string LOCATION = "location";
        private const string PRESENCE = "presence";

        #endregion

       /// <summary>
       /// Returns the name for each of the ten listed values. Any other value, such as an integer
       /// cast to the enum, gives an empty string.
       /// </summary>
       public static string PermissionPointName2Str(PermissionPointName obj)
        {
            switch (obj)
            {
                case PermissionPointName.Identity:
                    return IDENTITY;
                case PermissionPointName.Birthday:
                    return BIRTHDAY;
                case PermissionPointName.Buddy:
                    return BUDDY;
                case PermissionPointName.Business:
                    return BUSINESS;
                case PermissionPointName.Contact:
                    return CONTACT;
                case PermissionPointName.Email:
                    return EMAIL;
                case PermissionPointName.Ivr:
                    return IVR;
                case PermissionPointName.Location:
                    return LOCATION;
                case PermissionPointName.Phone:
                    return PHONE;
                case PermissionPointName.Presence:
                    return PRESENCE;
            }
            return string.Empty;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Phone" or " phone" is not recognised. An
        /// unknown or null string returns default(PermissionPointName), the value whose underlying
        /// number is 0.
        /// </summary>
        public static PermissionPointName Str2PermissionPointName(string pointName)
        {
            switch (pointName)
            {
                case IDENTITY:
                    return PermissionPointName.Identity;
                case PHONE:
                    return PermissionPointName.Phone;
                case EMAIL:
                    return PermissionPointName.Email;
                case BIRTHDAY:
                    return PermissionPointName.Birthday;
                case BUSINESS:
                    return PermissionPointName.Business ;
                case CONTACT:
                    return PermissionPointName.Contact;
                case BUDDY:
                    return PermissionPointName.Buddy;
                case IVR:
                    return PermissionPointName.Ivr;
                case LOCATION:
                    return PermissionPointName.Location;
                case PRESENCE:
                    return PermissionPointName.Presence;
            }
            return default(PermissionPointName);
        }
    
    }
}
