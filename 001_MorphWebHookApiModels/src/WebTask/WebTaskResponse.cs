/*
 * WebTask data extended with MetricDto counters for active executions and for executions over 24
 * hours and 30 days.
 */
using Morph.WebHook.ApiModels;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class WebTaskResponse : WebTaskDto
    {
        public MetricDto ActiveExecutions { get; set; }

        public MetricDto ExecutionsPer24h { get; set; }

        public MetricDto ExecutionsPerLast30d { get; set; }
    }
}
