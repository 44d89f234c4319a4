using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Picks the publisher for a run session's result output kind.
/// </summary>
public interface IRunSessionResultPublisherFactory
{
    bool TryGetFor(RunSessionResultOutput runSessionResultOutput, out IRunSessionResultPublisher publisher);
}
