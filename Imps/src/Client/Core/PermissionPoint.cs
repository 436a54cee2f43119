/*
 * Describes one permission point: its name, the default value used when nothing else supplies one,
 * and whether the point is resolved through the user's global permissions.
 */
using Imps.Common.Permission;

namespace Imps.Client.Core
{
    public class PermissionPoint
    {
        PermissionPointName _pointName;
        int _defaultValue;
        bool _isGlobal;

        /// <summary>
        /// This constructor leaves the default value at 0 and IsGlobal false.
        /// </summary>
        public PermissionPoint(PermissionPointName name)
        {
            _pointName = name;
        }

        public PermissionPoint(PermissionPointName name, int defaultValue, bool isGlobal)
        {
            _pointName = name;
            _defaultValue = defaultValue;
            _isGlobal = isGlobal;
        }

        public PermissionPointName PointName
        {
            get { return _pointName; }
        }

        public int DefaultValue
        {
            get { return _defaultValue; }
        }

        public bool IsGlobal
        {
            get { return _isGlobal; }
        }
    }
}
