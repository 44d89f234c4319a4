/*
 * Retry policy with a fixed number of retries, all after the same interval. Each NextRetryIn call
 * uses up one retry and returns the interval; once the count reaches zero it returns None.
 * ForbidRetry drops the remaining count to zero. Both methods lock, so concurrent callers cannot
 * use up the same retry twice. Example: with 2 retries and 5s, calls give 5s, 5s, then None.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.RetryStrategies
{
    public sealed class NTimesEqualIntervalRetryStrategy : IRetryStrategy
    {
        public int NRetries { get; }
        public TimeSpan Interval { get; }

        /// <summary>
        /// Guards NRetriesLeft, which can be read and changed from more than one thread.
        /// </summary>
        private object _lock = new object();

        public int NRetriesLeft { get; private set; } 
        
        public NTimesEqualIntervalRetryStrategy(int nRetries, TimeSpan interval)
        {
            // A zero interval is allowed and means an immediate retry; only negative intervals are
            // rejected.
            if(interval < TimeSpan.Zero)
                throw new ArgumentException("interval is le zero", nameof(interval));
            
            if(nRetries < 1)
                throw new ArgumentException("nRetries is less then 1", nameof(nRetries));
            
            
            NRetriesLeft = nRetries;
            NRetries = nRetries;
            Interval = interval;
        }
        
        public FSharpOption<TimeSpan> NextRetryIn()
        {
            lock (_lock)
            {
                if (NRetriesLeft > 0)
                {
                    NRetriesLeft -= 1;
                    return Interval;
                }
                
                return Microsoft.FSharp.Core.FSharpOption<TimeSpan>.None;
            }
        }

        public void ForbidRetry()
        {
            lock (_lock)
            {
                NRetriesLeft = 0;
            }
        }
    }
}
