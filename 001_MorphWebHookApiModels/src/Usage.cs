/*
 * Usage metrics for webhooks and clients: pop and peek calls over 24 hours and processing over 30
 * days, each held as a MetricDto.
 */
using System;

namespace Morph.WebHook.ApiModels
{
    public class UsageMetricsDto
    {
        public MetricDto PopCallsPerLast24h { get; set; }
        public MetricDto PeekCallsPerLast24h { get; set; }
        
        /// <remarks>
        /// Can be removed once we obsolete client (&lt;client-2-31)
        /// </remarks>
        [Obsolete("Can be removed once we obsolete client (<client-2-31)", true)]
        public MetricDto ProcesssedPerLast30d
        {
            // Forwards to ProcessedPerLast30d in both directions, so both names read and write one
            // value.
            get => ProcessedPerLast30d;
            set => ProcessedPerLast30d = value;
        }

        public MetricDto ProcessedPerLast30d { get; set; }
        public int? MessagesNotProcessed { get; set; }
    }

    /// <summary>
    /// The client-level subclass adds execution metrics and a pay-per-use counter.
    /// </summary>
    public class ClientUsageMetricDto: UsageMetricsDto
    {
        public MetricDto ExecutionsPerLast30d { get; set; }
        public int PayPerUseExecutionsCounter { get; set; }
    }

    public class MetricDto
    {
        public string MetricName { get; set; }
        public int N { get; set; }
        public int Sum { get; set; }
        public DateTime? Last { get; set; }
    }
}
