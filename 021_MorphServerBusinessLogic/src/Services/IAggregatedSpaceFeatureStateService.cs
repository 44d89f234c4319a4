using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Gathers the state of every feature of a space from the orchestrators that run them.
    /// </summary>
    public interface IAggregatedSpaceFeatureStateService
    {
        AggregatedSpaceFeaturesState GetForSpace(IServerSpace space);
    }
}
