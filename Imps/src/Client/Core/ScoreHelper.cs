/*
 * Fetches the user's score from the server on a thread-pool thread. GetScore sends a GetScore SIP
 * request with three retries, then blocks on an AutoResetEvent for up to 90 seconds. The response,
 * send-failure and timeout handlers each set that event, releasing the wait. A successful body is
 * handed to ScoreInfo to parse, cache and persist.
 */
using System;
using System.Threading;

using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Utils;

namespace Imps.Client.Core
{
    public class ScoreHelper
    {
        /// <summary>
        /// Milliseconds: 90 × 1000 gives a 90-second wait in GetScore.
        /// </summary>
        const int Timeout = 90 * 1000;
        User _user;
        AutoResetEvent waitScore;
        /// <summary>
        /// Holds the latest request, and the failure handlers pass this field to ErrorHelper rather
        /// than the sender.
        /// </summary>
        SipRequest req;

        int retryTime = 3;//重试的时间
        public ScoreHelper(User user)
        {
            _user = user;
        }

        public User User
        {
            get { return _user; }
        }

        public void GetScore(object args)
        {
            req = this.User.CreateSipRequest("S");
            req.Message.AddHeader(new SipcEventHeader("GetScore"));
            req.RetryTimes = retryTime;
            req.FinalResponseReceived += new EventHandler<SipResponseReceivedEventArgs>(req_FinalResponseReceived);
            // 处理超时和发送时的错误
            req.SendMessageFailed += new EventHandler<FailedEventArgs>(req_SendMessageFailed);
            req.WaitResponseTimeout += new EventHandler(req_WaitResponseTimeout);

            // Created on the first call and reused. Being auto-reset, each Set releases a single
            // wait.
            if (waitScore == null) waitScore = new AutoResetEvent(false);

            this.User.SendSipMessage(req);
            // Returns once the event is set or the timeout passes, whichever comes first. The
            // result is ignored and the log line is written either way.
            waitScore.WaitOne(Timeout, false);
            LogHelper.LogInfo("获取积分数据结束");
        }

        private void req_WaitResponseTimeout(object sender, EventArgs e)
        {
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            waitScore.Set();
        }

        private void req_SendMessageFailed(object sender, FailedEventArgs e)
        {
            ErrorHelper.HandleSendRequestErrorAndTimeout(req);
            waitScore.Set();
        }

        void req_FinalResponseReceived(object sender, SipResponseReceivedEventArgs e)
        {
            SipResponse res = e.Response;
            if (res.IsOK)
            {
                try
                {
                    string xml = res.Message.Body;
                    // Parse and save errors are swallowed, and the finally block still releases
                    // the waiting thread.
                    this.User.ScoreInfo.SaveScoreCache(xml);
                }
                catch
                {
                }
                finally
                {
                    waitScore.Set();
                }
            }
            else
            {
                // On a failure status the waiter is released first, then the response goes to
                // ErrorHelper.
                waitScore.Set();
                ErrorHelper.HandleReceivedErrorResponse(res);
            }
        }

        private void ClearScore()
        {
            this.User.ScoreInfo._scoreVale = 0;
            this.User.ScoreInfo._scoreLevel = 0;
            this.User.ScoreInfo._levelScore = 0;
            this.User.ScoreInfo._saveDate = new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// Returns at once; GetScore then runs and blocks on a pool thread.
        /// </summary>
        public void AsyncGetScore()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetScore));
        }

    }
}
