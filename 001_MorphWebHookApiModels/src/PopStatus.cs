/*
 * Pop outcome: ok, a partial result on quota, or the quota or rate limit exceeded.
 */
namespace Morph.WebHook.ApiModels
{
    public enum PopStatus
    {
        None = 0,
        Ok = 1,
        PartialResultQuotaExceeded = 2,
        QuotaExceeded = 3,
        RateLimitExceeded = 4
    }
}
