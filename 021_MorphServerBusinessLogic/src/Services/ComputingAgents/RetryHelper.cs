/*
 * Runs an async action up to a fixed number of attempts with a constant pause between them,
 * reporting failures through optional callbacks instead of throwing.
 */
using System;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public static class RetryHelper
{
    public static async Task RetrySafeAsync(
        int maxAttempts,
        TimeSpan delay,
        Func<int, Task> action,
        Func<Exception, Task>? onSingleAttemptFailed = null,
        Func<Exception?, Task>? onAllRetriesFailed = null)
    {
        Exception? lastEx = null;

        // Declared outside the loop so the final check can tell exhaustion from an early return;
        // after exhaustion it equals maxAttempts + 1, while with maxAttempts 0 the loop never runs
        // and no callback fires.
        int attempt;
        for (attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                // Receives the 1-based attempt number; for maxAttempts 3 with every call failing,
                // attempts 1, 2 and 3 run with two delays between them.
                await action(attempt);
                return; // success
            }
            catch (Exception ex)
            {
                lastEx = ex;

                if (onSingleAttemptFailed != null)
                {
                    try
                    {
                        // Callback exceptions are swallowed so they cannot stop the remaining
                        // attempts.
                        await onSingleAttemptFailed(ex);
                    }
                    catch
                    {
                        // never break your logic
                    }
                }

                // delay only if we will retry
                if (attempt < maxAttempts)
                    await Task.Delay(delay);
            }
        }

        // all attempts failed
        if (onAllRetriesFailed != null && maxAttempts > 0 && attempt > maxAttempts)
        {
            // Reached only after every attempt failed, so lastEx holds the last exception; the
            // method then completes normally without rethrowing it.
            try
            {
                await onAllRetriesFailed(lastEx);
            }
            catch
            {
                // never break your logic
            }
        }
    }
}
