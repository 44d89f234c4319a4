using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Common.Throttle
{
    public interface IThrottle
    {
        /// <summary>
        /// Calls allowed per period; zero means no limit.
        /// </summary>
        long CallQuota { get; }
        long QuotaPeriodMs { get; }
        /// <summary>
        /// Update Quota parameters
        /// </summary>
        /// <param name="callQuota">Number of calls allowed in a quota period</param>
        /// <param name="quotaPeriodMs">Quota period in millis</param>
        Task RefreshQuotas(int? callQuota = null, int? quotaPeriodMs = null, CancellationToken token = default);
        /// <summary>
        /// Completes when a call may proceed; cancelling the token abandons the wait.
        /// </summary>
        Task WaitAsync(CancellationToken token = default);
    }
}
