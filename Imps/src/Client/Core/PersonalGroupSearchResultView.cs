/*
 * A property bag with one search hit in string form for display. No field is initialised, so each
 * property reads null until it is set, and every value is stored exactly as given with no parsing
 * or checks.
 */
namespace Imps.Client.Core
{
    public class PersonalGroupSearchResultView
    {
        /// <summary>
        /// Kept as text. It is not mapped to PersonalGroupValidateType here.
        /// </summary>
        private string _verifyMethod;
        /// <summary>
        /// A string, not an int, so no numeric check or parsing happens here.
        /// </summary>
        private string _groupMemberCount;
        private string _groupID;
        private string _groupName;
        private string _groupCategory;

        public string VerifyMethod
        {
            get
            {
                return this._verifyMethod;
            }
            set
            {
                this._verifyMethod = value;
            }
        }

        public string GroupMemberCount
        {
            get
            {
                return this._groupMemberCount;
            }
            set
            {
                this._groupMemberCount = value;
            }
        }

        public string GroupID
        {
            get
            {
                return this._groupID;
            }
            set
            {
                this._groupID = value;
            }
        }

        public string GroupName
        {
            get
            {
                return this._groupName;
            }
            set
            {
                this._groupName = value;
            }
        }

        public string GroupCategory
        {
            get
            {
                return this._groupCategory;
            }
            set
            {
                this._groupCategory = value;
            }
        }
    }
}
