/*
 * Login step for the score stage. A cache-hit query loads the stored score from local storage.
 * Execution hands the server request to ScoreHelper and reports progress and any exception to the
 * listener.
 */
namespace Imps.Client.Core
{
    using System;


    /// <summary>
    /// 取得积分操作
    /// </summary>
    public sealed class GetScoreAction : LoginAction
    {
        const string errorMessage = "获取积分数据出现错误";

        ScoreHelper _scoreHelp; 

        public GetScoreAction(User user, ILoginListner listener)
            : base(user, listener)
        {
            _scoreHelp = new ScoreHelper(user);
        }

        public override LoginStage LoginStage
        {
            get { return LoginStage.GetScore; }
        }

        public override bool LocalCacheHit
        {
            get
            {
                // The load result is not checked, so the property reports a hit after every load
                // attempt.
                this.User.ScoreInfo.loadScoreFromLocalStorage();
                return true;
            }
        }

        public override bool Execute()
        {
            try
            {
                // When the score function is limited, the step succeeds without sending any
                // request.
                if (FuncLimitedSetting.ScorFuncLimited == true) return true;
                NotifyMessage("开始获取积分数据");
                // This only queues the request on the thread pool, so the next message is sent
                // without waiting for the response.
                _scoreHelp.AsyncGetScore();
                NotifyMessage("获取积分数据结束");
            }
            catch (Exception e)
            {
                NotifyException(errorMessage, e);
            }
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
        }
    }
}
