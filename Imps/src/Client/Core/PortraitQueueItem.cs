using Imps.Common;

namespace Imps.Client.Core
{
    /// <summary>
    /// A portrait waiting to be downloaded: whose personal info it is for, the uri it is
    /// requested by, and how urgent it is.
    /// </summary>
    public class PortraitQueueItem
    {
        private PersonalInfoBase _personalInfo;
        private IicUri _uri;
        private int _priority;

        public PortraitQueueItem(PersonalInfoBase personalInfo, int priority)
        {
            _personalInfo = personalInfo;
            _priority = priority;
            if (personalInfo is ContactInfo)
            {
                _uri = ((ContactInfo)personalInfo).Owner.Uri;
            }
            else if (personalInfo is UserInfo)
            {
                _uri = ((UserInfo)personalInfo).Owner.Uri;
            }
        }

        public PersonalInfoBase PersonalInfo
        {
            get { return _personalInfo; }
        }

        public IicUri Uri
        {
            get { return _uri; }
        }

        public int Priority
        {
            get { return _priority; }
        }
    }
}
