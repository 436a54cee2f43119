/*
 * Gives the voice-chat permission choices for each permission range, and a Chinese label for each.
 * Global offers all six choices, graded by whether buddies and strangers may call directly, must
 * ask first, or are refused. Personal and FinalValue offer only CanDirectCall, ShouldRequest and
 * DenyAll.
 */
namespace Imps.Common
{
    public class VoiceChatPermissionValueHelper
    {
        #region field

        /// <summary>
        /// These arrays go out by reference from EnumPermissionValues. Their order is the order
        /// callers get, and a caller's write changes them for all later calls.
        /// </summary>
        static private VoiceChatPermissionValue[] _globalValues ={VoiceChatPermissionValue.CanDirectCall, 
                                                                    VoiceChatPermissionValue.BuddyCanDirectCall_StrangerShouldRequest,
                                                                    VoiceChatPermissionValue.BuddyCanDirectCall_DenyStranger,
                                                                    VoiceChatPermissionValue.ShouldRequest, 
                                                                    VoiceChatPermissionValue.BuddyShouldRequest_DenyStranger,
                                                                    VoiceChatPermissionValue.DenyAll};

        static private VoiceChatPermissionValue[] _personalValues = {VoiceChatPermissionValue.CanDirectCall, 
                                                                    VoiceChatPermissionValue.ShouldRequest, 
                                                                    VoiceChatPermissionValue.DenyAll};

        #endregion

        #region method

        static public VoiceChatPermissionValue[] EnumPermissionValues(PermissionRange permissionRange)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    return _globalValues; 

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    return _personalValues;

                default:
                    // Unknown ranges get a new zero-length array, not null.
                    return new VoiceChatPermissionValue[0];
            }
        }

        /// <summary>
        /// Labels are chosen by range first, then by value. DenyAll reads 拒绝所有人 (refuse everyone)
        /// under Global but just 拒绝 (refuse) under Personal and FinalValue. The buddy-specific
        /// choices are labelled only under Global, so (Personal, BuddyCanDirectCall_DenyStranger)
        /// gives an empty string, as does any unknown range.
        /// </summary>
        static public string VoiceChatPermissionValue2Str(PermissionRange permissionRange, VoiceChatPermissionValue voiceChatPermission)
        {
            switch (permissionRange)
            {
                case PermissionRange.Global:
                    switch (voiceChatPermission)
                    {
                        case VoiceChatPermissionValue.CanDirectCall:
                            return "直接呼叫我";

                        case VoiceChatPermissionValue.BuddyCanDirectCall_StrangerShouldRequest:
                            // Buddies may call directly; everyone else must ask first.
                            return "好友可直接呼叫我, 其他人需向我申请";

                        case VoiceChatPermissionValue.BuddyCanDirectCall_DenyStranger:
                            return "好友可直接呼叫我, 拒绝其他人";

                        case VoiceChatPermissionValue.ShouldRequest:
                            return "每次向我申请";

                        case VoiceChatPermissionValue.BuddyShouldRequest_DenyStranger:
                            // Buddies must ask first; everyone else is refused.
                            return "好友需向我申请，拒绝其他人";

                        case VoiceChatPermissionValue.DenyAll:
                            return "拒绝所有人";

                        default:
                            return string.Empty;
                    }

                case PermissionRange.Personal:
                case PermissionRange.FinalValue:
                    switch (voiceChatPermission)
                    {
                        case VoiceChatPermissionValue.CanDirectCall:
                            return "直接呼叫我";

                        case VoiceChatPermissionValue.ShouldRequest:
                            return "每次向我申请";

                        case VoiceChatPermissionValue.DenyAll:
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
