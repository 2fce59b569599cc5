/*
 * Runs an action again after a failure, sleeping between attempts on the calling thread.
 */
using System;
using System.Threading;

namespace Pegasus.Common.Utilities
{
    public static class RetryActor
    {
        // Up to maxRetryCount attempts, minRetryInterval apart; the last failure is rethrown.
        public static void Do(Action action, TimeSpan minRetryInterval = default, int maxRetryCount = 3)
        {
            // With maxRetryCount of 1 or less, the filter is false on the first attempt, so the
            // action runs once and its exception propagates.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch when (attempt < maxRetryCount)
                {
                    // The default interval is zero, so the retry then follows at once.
                    Thread.Sleep(minRetryInterval);
                }
            }
        }
    }
}
