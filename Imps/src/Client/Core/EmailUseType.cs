/*
 * Names three kinds of email, each tagged with a Description holding a dotted resource key rather
 * than display text.
 */
using System.ComponentModel;

namespace Imps.Client.Core
{
    /// <summary>
    /// Backed by short with members from 1, so default value 0 matches none.
    /// </summary>
    public enum EmailUseType : short
    {
        /// <summary>
        /// 个人邮箱
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.PersonalInfo.PersonalEmail")]
        PersonalEmail = 1,
        /// <summary>
        /// 工作邮箱
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.PersonalInfo.WorkEmail")]
        WorkEmail = 2,
        /// <summary>
        /// 其他
        /// </summary>
        [Description("Imps.Client.Resource.StringTable.PersonalInfo.ElseEmail")]
        ElseEmail = 3
    }
}
