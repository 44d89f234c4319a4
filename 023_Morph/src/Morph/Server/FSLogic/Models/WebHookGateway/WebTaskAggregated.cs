using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Aggregated UI object that holds several related entities at once.
    /// </summary>
    /// <see cref="WebTaskSyncState"/>
    [Serializable]
    public class WebTaskAggregated
    {
        // ReSharper disable InconsistentNaming
        internal WebTaskSyncState webTaskSyncState;

        /// <summary>
        /// This is None when the gateway gave no metrics.
        /// </summary>
        internal FSharpOption<GatewayWebTaskMetricsValue> webTaskMetrics;

        /// <summary>
        /// This is None when the web task has no gateway counterpart yet.
        /// </summary>
        internal FSharpOption<GatewayWebTaskFqn> webTaskFqn;

        internal WebTaskCrossLinks webTaskCrossLinks;

        internal WebTaskEntity webTask;

        /// <summary>
        /// This is None when no public URL is known.
        /// </summary>
        internal FSharpOption<string> publicUrl;

        // ReSharper restore InconsistentNaming

        public WebTaskSyncState WebTaskSyncState => webTaskSyncState;
        public FSharpOption<GatewayWebTaskMetricsValue> WebTaskMetrics => webTaskMetrics;
        public WebTaskCrossLinks CrossLinks => webTaskCrossLinks;
        public WebTaskEntity WebTask => webTask;

        /// <summary>The id of the web task (its entity holds it).</summary>
        public WebTaskId WebTaskId => webTask.WebTaskId;
        public FSharpOption<string> PublicUrl => publicUrl;
    }
}
