/*
 * Gives the location-sharing choices each permission range allows, and a Chinese label for each
 * choice. Global offers Open, OpenToBuddy, AskMeEveryTime and Hide; Personal and FinalValue drop
 * OpenToBuddy.
 */
namespace Imps.Common
{
    public class LocationPermissionValueHelper
    {
        #region field

        /// <summary>
        /// Shared static arrays handed out without copying; the order here is the order
        /// EnumPermissionValues returns.
        /// </summary>
        static private LocationPermissionValue[] _globalValues ={LocationPermissionValue.Open, 
                                                                    LocationPermissionValue.OpenToBuddy,
                                                                    LocationPermissionValue.AskMeEveryTime,
                                                                    LocationPermissionValue.Hide}; 

        static private LocationPermissionValue[] _personalValues = {LocationPermissionValue.Open,
                                                                    LocationPermissionValue.AskMeEveryTime,
                                                                    LocationPermissionValue.Hide};

        #endregion

        #region method

        static public LocationPermissionValue[] EnumPermissionValues(PermissionRange permissionRange)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    return _globalValues; 

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    return _personalValues;

                default:
                    // A range outside the three known ones yields an empty array, never null.
                    return new LocationPermissionValue[0];
            }
        }

        /// <summary>
        /// AskMeEveryTime reads 每次询问我 (ask me every time), Open reads 公开 and Hide reads 保密 under
        /// every listed range. OpenToBuddy is labelled 对好友公开 only under Global. Paired with
        /// Personal or FinalValue it falls to the inner default, so (Personal, OpenToBuddy) gives
        /// an empty string.
        /// </summary>
        static public string LocationPermissionValue2Str(PermissionRange permissionRange, LocationPermissionValue allowPermission)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    switch (allowPermission)
                    {
                        case LocationPermissionValue.Open:
                            return "公开";

                        case LocationPermissionValue.OpenToBuddy:
                            return "对好友公开";

                        case LocationPermissionValue.AskMeEveryTime:
                            return "每次询问我";

                        case LocationPermissionValue.Hide:
                            return "保密";

                        default:
                            return string.Empty;
                    }

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    switch (allowPermission)
                    {
                        case LocationPermissionValue.Open:
                            return "公开";

                        case LocationPermissionValue.AskMeEveryTime:
                            return "每次询问我";

                        case LocationPermissionValue.Hide:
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
