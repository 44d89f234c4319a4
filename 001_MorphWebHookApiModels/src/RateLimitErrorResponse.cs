/*
 * Rate-limit error body that names the exceeded quota and the time to retry.
 */
using System;

namespace Morph.WebHook.ApiModels
{
    public class RateLimitErrorResponse: BaseApiErrorResponse
    {
        public RateLimitErrorResponse()
        {
            ErrorType = RateLimitError;
        }

        public Metric QuotaExceeded { get; set; }

        public DateTime RetryAfter { get; set; }
        public DateTime ServerTime { get; set; }

        public TimeSpan RetryAfterDiff
        {
            // Computed from both times, so a retry time 30 seconds after server time gives 30
            // seconds; the setter ignores input.
            get => RetryAfter.Subtract(ServerTime);
            set { }
        }
    }
}
