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
    public class WebSpaceAggregated
    {
        // ReSharper disable InconsistentNaming
        internal WebSpaceEntity webSpace;

        /// <summary>
        /// This is the gateway-side part of the same web space, shown with the local entity.
        /// </summary>
        internal GatewayWebSpace gatewayWebSpace;
        // ReSharper restore InconsistentNaming

        public GatewayWebSpace GatewayWebSpace => gatewayWebSpace;
    }
}
