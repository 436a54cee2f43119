using System;
using System.Collections.Generic;
using System.Text;
using Imps.Client.Core;
using Imps.Client.Utils;
using Imps.Common.Permission;

namespace Imps.Common
{
    /// <summary>
    /// The values of a set of permission points, one per point. The server and the local store
    /// write them as "name=value" pairs joined by ';' (for example "identity=1;presence=0"),
    /// with the names of PermissionPointNameHelper.
    /// </summary>
    public class PermissionDict : IEnumerable<PermissionPointValue>
    {
        private List<PermissionPointValue> _values = new List<PermissionPointValue>();

        /// <summary>
        /// A value for a point already held replaces the old one.
        /// </summary>
        public void Add(PermissionPointValue value)
        {
            PermissionPointValue old = this[value.PermissionPoint.PointName];
            if (old != null)
                _values.Remove(old);
            _values.Add(value);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public void Sort()
        {
            _values.Sort(delegate(PermissionPointValue x, PermissionPointValue y)
            {
                return ((int)x.PermissionPoint.PointName).CompareTo((int)y.PermissionPoint.PointName);
            });
        }

        /// <summary>
        /// Null when the point is not held.
        /// </summary>
        public PermissionPointValue this[PermissionPointName name]
        {
            get
            {
                foreach (PermissionPointValue value in _values)
                {
                    if (value.PermissionPoint.PointName == name)
                        return value;
                }
                return null;
            }
        }

        public PermissionPointValue PermissionPointContact
        {
            get { return this[PermissionPointName.Contact]; }
        }

        public PermissionPointValue PermissionPointIdentity
        {
            get { return this[PermissionPointName.Identity]; }
        }

        public PermissionPointValue PermissionPointPresence
        {
            get { return this[PermissionPointName.Presence]; }
        }

        /// <summary>
        /// Takes the values the server sent: each named point held gets the value as its stored
        /// value (dropping what was proposed) and as its final value. Unknown names, points not
        /// held and values that are not numbers are skipped.
        /// </summary>
        public virtual void UpdateValues(string values, PermissionManager manager)
        {
            if (string.IsNullOrEmpty(values))
                return;

            foreach (string pair in values.Split(';'))
            {
                int p = pair.IndexOf('=');
                if (p <= 0)
                    continue;

                string name = pair.Substring(0, p).Trim();
                int value;
                if (!int.TryParse(pair.Substring(p + 1).Trim(), out value))
                    continue;

                // An unknown name maps to the default point, so the name has to map back to itself.
                PermissionPointName point = PermissionPointNameHelper.Str2PermissionPointName(name);
                if (PermissionPointNameHelper.PermissionPointName2Str(point) != name)
                    continue;

                PermissionPointValue ppv = this[point];
                if (ppv == null)
                    continue;

                ppv.Value = new ProposedData<int>(value);
                ppv.FinalValue = value;
            }
        }

        /// <summary>
        /// The pairs of the points with a proposed value; empty when nothing is proposed.
        /// </summary>
        public string GetProposedValues()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PermissionPointValue ppv in _values)
            {
                if (ppv.Value != null && ppv.Value.HasProposedValue)
                    AppendPair(sb, ppv.PermissionPoint.PointName, ppv.Value.ProposedValue);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The pairs of the stored values; points without one (null or negative) are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PermissionPointValue ppv in _values)
            {
                if (ppv.Value != null && ppv.Value.OriginalValue >= 0)
                    AppendPair(sb, ppv.PermissionPoint.PointName, ppv.Value.OriginalValue);
            }
            return sb.ToString();
        }

        private static void AppendPair(StringBuilder sb, PermissionPointName name, int value)
        {
            if (sb.Length > 0)
                sb.Append(';');
            sb.Append(PermissionPointNameHelper.PermissionPointName2Str(name));
            sb.Append('=');
            sb.Append(value);
        }

        public IEnumerator<PermissionPointValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
