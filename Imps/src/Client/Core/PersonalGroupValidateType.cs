namespace Imps.Client.Core
{
    /// <summary>
    /// 验证方式
    /// </summary>
    public enum PersonalGroupValidateType
    {
        /// <summary>
        /// 所有人都可以直接加入
        /// </summary>
        AllAgree = 1,
        /// <summary>
        /// 加入需要验证
        /// </summary>
        NeedValidate = 3,
        /// <summary>
        /// 拒绝任何人加入
        /// </summary>
        AllRejct = 2
    }
}
