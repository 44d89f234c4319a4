using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Throttle step: LimitConcurrency stays on this step, while NoThrottling or WithThrottle moves
    /// the chain to the retry strategy.
    /// </summary>
    public interface IQueryServiceThrottleBuilder
    {
        /// <summary>
        /// allows specifying maximum concurrency level
        /// </summary>
        /// <param name="maxConcurrency">max concurrent requests being made</param>
        IQueryServiceThrottleBuilder LimitConcurrency(int maxConcurrency);
        
        /// <summary>
        /// no throttling
        /// </summary>
        IQueryServiceFallbackStrategyBuilder NoThrottling();

        /// <summary>
        /// allows specifying a throttle
        /// </summary>
        IQueryServiceFallbackStrategyBuilder WithThrottle(Morph.CSContracts.RateLimiting.IThrottle throttle);
        
        /// <summary>
        /// allows specifying throttle, with optional one - custom throttle header filter
        /// </summary>
        /// <param name="throttle"></param>
        /// <param name="customThrottleFilter">custom throttle filter</param>
        IQueryServiceFallbackStrategyBuilder WithThrottle(Morph.CSContracts.RateLimiting.IThrottle throttle,
            System.Func<HttpResponseHeaders, Task>? customThrottleFilter);
    }
}
