using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Execution counts of a web task as the gateway reports them.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebTaskMetricsValue
    {
        /// <summary>
        /// The counts of executions of the last 24 hours and 30 days with their last dates (None
        /// where the gateway gave no counters: ToModelFromWebTaskDto).
        /// </summary>
        public GatewayWebTaskMetricsValue(long executionsPer24h, FSharpOption<DateTime> executionsPer24hDate,
            long executionsPerLast30d, FSharpOption<DateTime> executionsPerLast30dDate)
        {
            this.executionsPer24h = executionsPer24h;
            this.executionsPer24hDate = executionsPer24hDate;
            this.executionsPerLast30d = executionsPerLast30d;
            this.executionsPerLast30dDate = executionsPerLast30dDate;
        }

        public long executionsPer24h { get; }

        public FSharpOption<DateTime> executionsPer24hDate { get; }

        public long executionsPerLast30d { get; }

        public FSharpOption<DateTime> executionsPerLast30dDate { get; }
    }

    /// <summary>
    /// A web task as it stands on the gateway.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebTask
    {
        public GatewayWebTask(GatewayWebTaskFqn gatewayWebTaskFqn, string name, string publicUrl, SyncTag syncTag,
            GatewayWebTaskMetricsValue metrics)
        {
            this.gatewayWebTaskFqn = gatewayWebTaskFqn;
            this.name = name;
            this.publicUrl = publicUrl;
            this.syncTag = syncTag;
            this.metrics = metrics;
        }

        public GatewayWebTaskFqn gatewayWebTaskFqn { get; }

        public string name { get; }

        public string publicUrl { get; }

        public SyncTag syncTag { get; }

        public GatewayWebTaskMetricsValue metrics { get; }
    }
}
