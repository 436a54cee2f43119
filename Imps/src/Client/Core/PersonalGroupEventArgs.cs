using System;

namespace Imps.Client.Core
{
    /// <summary>
    /// A personal group was added, removed or changed.
    /// </summary>
    public class PersonalGroupEventArgs : EventArgs
    {
        private PersonalGroup _group;

        public PersonalGroupEventArgs(PersonalGroup group)
        {
            _group = group;
        }

        public PersonalGroup Group
        {
            get { return _group; }
        }
    }
}
