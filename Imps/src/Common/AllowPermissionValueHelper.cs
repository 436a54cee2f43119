/*
 * Supplies the allow/deny choices available in each permission range, and their Chinese display
 * labels. The Global range offers Allow, AllowBuddy and Deny; Personal and FinalValue share the
 * two-value list.
 */
namespace Imps.Common
{
    public class AllowPermissionValueHelper
    {
        #region field

        /// <summary>
        /// These arrays are returned directly, not copied. A caller that writes into a result
        /// changes it for every later call.
        /// </summary>
        static private AllowPermissionValue[] _globalValues ={AllowPermissionValue.Allow, 
                                                                AllowPermissionValue.AllowBuddy,
                                                                AllowPermissionValue.Deny}; 

        static private AllowPermissionValue[] _personalValues = {AllowPermissionValue.Allow,
                                                                AllowPermissionValue.Deny};

        #endregion

        #region method

        static public AllowPermissionValue[] EnumPermissionValues(PermissionRange permissionRange)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    return _globalValues; 

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    return _personalValues;

                default:
                    // Any other range gets a fresh empty array rather than null.
                    return new AllowPermissionValue[0];
            }
        }

        /// <summary>
        /// Labels depend on the range: Global Allow reads 允许所有人 (allow everyone), while Personal
        /// Allow reads just 允许 (allow). A value not listed for the range, such as AllowBuddy with
        /// Personal, gives an empty string, as does an unknown range.
        /// </summary>
        static public string AllowPermissionValue2Str(PermissionRange permissionRange, AllowPermissionValue allowPermission)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    switch (allowPermission)
                    {
                        case AllowPermissionValue.Allow:
                            return "允许所有人";

                        case AllowPermissionValue.AllowBuddy:
                            return "只允许好友和手机好友";

                        case AllowPermissionValue.Deny:
                            return "拒绝所有人";

                        default:
                            return string.Empty;
                    }

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:

                    switch (allowPermission)
                    {
                        case AllowPermissionValue.Allow:
                            return "允许";

                        case AllowPermissionValue.Deny:
                            return "拒绝";

                        default:
                            return string.Empty;
                    }

                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
