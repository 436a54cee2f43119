using System.ComponentModel;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    /// <summary>
    /// IVR语音对象的状态
    /// </summary>
    public enum IVRParticipantStatus
    {
        /// <summary>
        /// 正在邀请
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.IVR.Inviting")]
        Inviting = 0,
        /// <summary>
        /// 等待应答：与正在邀请相同，新参与者的状态只在此时可以改变
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.IVR.Inviting")]
        Wait = Inviting,
        /// <summary>
        /// 取消邀请
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.IVR.CancelInvite")]
        Cancel = 1,
        /// <summary>
        /// 拒绝
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.IVR.DeclineInvite")]
        Decline = 2,
        /// <summary>
        /// 接受
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.IVR.Accept")]
        Accept = 3,
        /// <summary>
        /// 超时
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.IVR.OverTime")]
        OverTime = 4
    }
}
