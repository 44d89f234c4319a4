using System;
using System.Net.Http;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Retry step: choosing a strategy moves the chain on to error handling.
    /// WithCustomCanRetryHeuristics chains back to this step, so it must be called before a
    /// strategy is chosen.
    /// </summary>
    public interface IQueryServiceFallbackStrategyBuilder
    {
        /// <summary>
        /// provides custom `whether to retry` method
        /// </summary>
        /// <param name="canRetryHeuristics">custom heuristics function might return true to allow retry and false to disable it. if it returns null, default algorithm will be used</param>
        /// <param name="skipDefaultCanRetryHeuristics">whether to skip default heristics</param>
        IQueryServiceFallbackStrategyBuilder WithCustomCanRetryHeuristics(
            Func<ApiException, IntegratorRequest, bool?> canRetryHeuristics, bool skipDefaultCanRetryHeuristics = false);
        
        /// <summary>
        /// configure request with retry strategy Rfc2616.
        /// </summary>
        /// <param name="maxRetryCount">maximum number of retries</param>
        IQueryServiceErrorHandlerBuilder UsingRfc2616RetryStrategy(int maxRetryCount);

        /// <summary>
        /// configure request with custom retry strategy
        /// </summary>
        /// <param name="timeoutSelector">returns timeout. arguments are the current retry count and the exception</param>
        /// <param name="maxRetryCount">maximum number of retries</param>
        IQueryServiceErrorHandlerBuilder UsingCustomRetryStrategy(Func<int, ApiException, int> timeoutSelector,
            int maxRetryCount);

        /// <summary>
        /// configures request with fallback retry strategy, where time to sleep is calculating using an exponential backoff algorithm.
        /// </summary>
        /// <param name="baseWaitTime"></param>
        /// <param name="exponentialWaitTime"></param>
        /// <param name="maxRetryCount"></param>
        IQueryServiceErrorHandlerBuilder UsingFallbackRetryStrategy(int baseWaitTime, int exponentialWaitTime,
            int maxRetryCount);

        /// <summary>
        /// no retry
        /// </summary>
        IQueryServiceErrorHandlerBuilder NoRetryStrategy();
    }
}
