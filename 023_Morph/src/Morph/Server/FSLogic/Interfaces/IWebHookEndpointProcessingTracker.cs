using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Tracks bounded async WebHook processing activity per endpoint from Gateway dispatch acceptance
/// up to downstream WebHook processing completion/failure.
/// </summary>
public interface IWebHookEndpointProcessingTracker
{
    /// <summary>
    /// Marks processing cycle as started for one endpoint.
    /// </summary>
    void CycleStarted(string tenantId, string endpointId);

    /// <summary>
    /// Marks processing cycle as ended for one endpoint.
    /// </summary>
    void CycleEnded(string tenantId, string endpointId, bool failed);

    /// <summary>
    /// Tries to resolve the current processing-cycle state for one endpoint.
    /// </summary>
    FSharpOption<ProcessingCycleState> TryGet(string tenantId, string endpointId);
}
