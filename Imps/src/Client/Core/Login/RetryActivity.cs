/*
 * Drives repeated retries of a login action and decides when to stop. Each Execute call creates a
 * fresh RetryResult, lets the action fill it in, and returns whether the caller should call again.
 */
namespace Imps.Client.Core.Login
{
    public class RetryResult
    {
        bool _isSucceed, _isCompleted;

        public RetryResult(bool isCompleted, bool isSucceed)
        {
            _isCompleted = isCompleted;
            _isSucceed = isSucceed;
        }

        public RetryResult()
            : this(false, true)
        {
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            set { _isCompleted = value; }
        }

        public bool IsSucceed
        {
            get { return _isSucceed; }
            set { _isSucceed = value; }
        }
    }

    public class RetryActivity
    {
        private const int MAX_FAIL_TIMES = 3;

        internal readonly LoginAction _action;
        int _failedTimes;

        public RetryActivity(LoginAction action)
        {
            _action = action;
            _failedTimes = 0;
        }

        internal int FailedTimes
        {
            get { return _failedTimes; }
        }

        /// <summary>
        /// Continue retryActivity if returns true
        /// </summary>
        /// <returns></returns>
        public bool Execute()
        {
            try
            {
                // The default result is not completed and succeeded, so an action that leaves it
                // untouched counts as a success and resets the failure count.
                RetryResult result = new RetryResult();

                _action.Retry(result);

                if (result.IsCompleted)
                    return false;

                if (!result.IsSucceed)
                {
                    _failedTimes++;
                }
                else
                {
                    _failedTimes = 0;
                }
            }
            catch
            {
                _failedTimes++;
            }

            // Only consecutive failures count. Fail, fail, succeed resets the count to 0, while
            // three failures or exceptions in a row reach MAX_FAIL_TIMES and end the retries.
            if (FailedTimes >= MAX_FAIL_TIMES)
                return false;

            return true;
        }
    }
}
