/*
 * Records the state of the latest webhook processing cycle for each tenant and endpoint pair in
 * the cycles map. Starting a cycle marks it Running, and ending it marks it Failed or Drained.
 * TryGet reads the state back, and each call overwrites the previous state for its key.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    /// Процесс обработки одной вебточки - между источником и получателем вебхуков
    [Serializable]
    public partial class WebHookEndpointProcessingTracker : IWebHookEndpointProcessingTracker
    {
        void IWebHookEndpointProcessingTracker.CycleStarted(string tenantId, string endpointId)
        {
            cycles[key(tenantId, endpointId)] = ProcessingCycleState.Running;
        }

        void IWebHookEndpointProcessingTracker.CycleEnded(string tenantId, string endpointId, bool failed)
        {
            cycles[key(tenantId, endpointId)] = failed ? ProcessingCycleState.Failed : ProcessingCycleState.Drained;
        }

        FSharpOption<ProcessingCycleState> IWebHookEndpointProcessingTracker.TryGet(string tenantId, string endpointId)
        {
            if (cycles.TryGetValue(key(tenantId, endpointId), out ProcessingCycleState state))
            {
                return FSharpOption<ProcessingCycleState>.Some(state);
            }
            // None means no cycle has been recorded for this pair.
            return null;
        }

        internal string key(string tenantId, string endpointId)
        {
            // Both ids are trimmed and lowercased, so " T1 " and "e1" map to the key "t1/e1". A
            // null id throws on Trim.
            return (tenantId.Trim() + "/" + endpointId.Trim()).ToLowerInvariant();
        }
    }
}
