/*
 * Lists the information-visibility choices offered in each permission range and turns each choice
 * into its Chinese label. Global adds OpenToBuddy to the Open and Hide pair used by Personal and
 * FinalValue.
 */
namespace Imps.Common
{
    public class InformationPermissionValueHelper
    {
        #region field

        /// <summary>
        /// Returned by reference from EnumPermissionValues, so their order is the order callers
        /// see, and any write by a caller persists.
        /// </summary>
        static private InformationPermissionValue[] _globalValues ={InformationPermissionValue.Open, 
                                                                    InformationPermissionValue.OpenToBuddy,
                                                                    InformationPermissionValue.Hide}; 

        static private InformationPermissionValue[] _personalValues = {InformationPermissionValue.Open,
                                                                        InformationPermissionValue.Hide};

        #endregion

        #region method

        static public InformationPermissionValue[] EnumPermissionValues(PermissionRange permissionRange)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    return _globalValues; 

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    return _personalValues;

                default:
                    // Unlisted ranges get a new empty array rather than null.
                    return new InformationPermissionValue[0];
            }
        }

        /// <summary>
        /// Open and Hide read 公开 (public) and 保密 (private) in every listed range. OpenToBuddy,
        /// 对好友公开 (public to buddies), is labelled only under Global, so under Personal or
        /// FinalValue it returns an empty string, as do unknown ranges.
        /// </summary>
        static public string InformationPermissionValue2Str(PermissionRange permissionRange, InformationPermissionValue allowPermission)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    switch (allowPermission)
                    {
                        case InformationPermissionValue.Open:
                            return "公开";

                        case InformationPermissionValue.OpenToBuddy:
                            return "对好友公开";

                        case InformationPermissionValue.Hide:
                            return "保密";

                        default:
                            return string.Empty;
                    }

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    switch (allowPermission)
                    {
                        case InformationPermissionValue.Open:
                            return "公开";

                        case InformationPermissionValue.Hide:
                            return "保密";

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
