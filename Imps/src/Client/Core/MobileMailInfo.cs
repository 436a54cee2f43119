namespace Imps.Client.Core
{
    /// <summary>
    /// The user's mobile mail box. The feature is limited in this client
    /// (FuncLimitedSetting.MobileEmailFuncLimited), so no mail box information is ever fetched
    /// and there is nothing to hold or clear.
    /// </summary>
    public class MobileMailInfo : UserItemBase
    {
        public MobileMailInfo(User owner)
            : base(owner)
        {
        }

        public void Clear()
        {
        }
    }
}
