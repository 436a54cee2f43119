/*
 * Turns a PermissionRange into its Chinese label: 全局授权 (global), 个人授权 (personal) or 最终授权值 (final
 * value), and an empty string for anything else.
 */
namespace Imps.Common
{
    public class PermissionRangeHelper
    {
        static public string PermissionRange2Str(PermissionRange permissionRange)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    return "全局授权";

                case PermissionRange.Personal:
                    return "个人授权";

                case PermissionRange.FinalValue:
                     return "最终授权值";
  
                default:
                    return string.Empty;
            }
        }
    }
}
