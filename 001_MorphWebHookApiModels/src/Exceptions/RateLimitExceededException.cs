/*
 * A 429 exception that names the exceeded Metric and says when a retry may be made.
 */
using System;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class RateLimitExceededException : HttpApiException
    {
        public RateLimitExceededException() : base(429)
        {
        }

        public RateLimitExceededException(Metric quotaExceeded, DateTime retryAfter, DateTime serverTime) : base(429)
        {
            QuotaExceeded = quotaExceeded;
            RetryAfter = retryAfter;
            ServerTime = serverTime;
        }

        public Metric QuotaExceeded { get; set; }

        public DateTime RetryAfter { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Measured against the server's clock: a RetryAfter of 12:00:30 and a ServerTime of
        /// 12:00:00 give 30 seconds, and both left at MinValue give zero.
        /// </summary>
        public TimeSpan RetryAfterDiff => RetryAfter.Subtract(ServerTime);
        public DateTime ServerTime { get; set; } = DateTime.MinValue;
    }
}
