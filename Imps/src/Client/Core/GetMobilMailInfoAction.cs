namespace Imps.Client.Core
{
    /// <summary>
    /// Login step for the mobile mail box information. The feature is limited in this client
    /// (FuncLimitedSetting.MobileEmailFuncLimited is always true), so the step is skipped and
    /// reports success, as GetScoreAction does when scores are limited.
    /// </summary>
    public sealed class GetMobilMailInfoAction : LoginAction
    {
        public GetMobilMailInfoAction(User user, ILoginListner listener)
            : base(user, listener)
        {
        }

        public override LoginStage LoginStage
        {
            get { return LoginStage.GetMobilEmailInfo; }
        }

        public override bool LocalCacheHit
        {
            get { return true; }
        }

        public override bool Execute()
        {
            return true;
        }

        public override void Cancel()
        {
        }

        public override void Dispose()
        {
        }

        public override void Clear()
        {
            this.User.MobileMailInfo.Clear();
        }
    }
}
