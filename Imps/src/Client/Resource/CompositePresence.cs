/*
 * Pairs a main presence with an optional client-type category and gives the pair value equality.
 * Equals and GetHashCode both use both fields, so equal pairs work as matching dictionary keys.
 */
using Imps.Common;

namespace Imps.Client.Resource
{
    /// <summary>
    /// 终端在线状态组合体
    /// </summary>
    public class CompositePresence
    {
        private ClientTypeCategory? _ct;
        private MainPresence _mp;

        public CompositePresence(MainPresence mp, ClientTypeCategory? ct)
        {
            _mp = mp;
            _ct = ct;
        }


        public ClientTypeCategory? ClientTypeCategory
        {
            get
            {
                return _ct;
            }
        }

        public MainPresence MainPresence
        {
            get
            {
                return _mp;
            }
        }

        public override bool Equals(object obj)
        {
            CompositePresence other = obj as CompositePresence;
            if (other == null)
            {
                return false;
            }
            // Nullable comparison treats two null categories as equal and a null category as
            // different from any value.
            return other.ClientTypeCategory == this.ClientTypeCategory
                && other.MainPresence == this.MainPresence;
        }

        public override int GetHashCode()
        {
            if (_ct != null)
            {
                // Sums the two integer values. For example, a category of 1 and a presence of 2
                // give 3.
                return (int)_ct + (int)_mp;
            }
            else
            {
                // The offset keeps a null category from hashing like a category of 0. For example,
                // a presence of 2 gives 10002 here instead of 2.
                return (int)_mp + 10000;
            }
        }

    }
}
