using System.Collections.Concurrent;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    public partial class WebHookEndpointProcessingTracker
    {
        /// <summary>
        /// The state of the last processing cycle of each endpoint, by the tenant and endpoint key.
        /// </summary>
        internal readonly ConcurrentDictionary<string, ProcessingCycleState> cycles = new ConcurrentDictionary<string, ProcessingCycleState>();
    }
}
