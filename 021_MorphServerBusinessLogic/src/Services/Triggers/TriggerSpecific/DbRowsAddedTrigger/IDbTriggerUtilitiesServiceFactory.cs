using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;

/// <summary>
/// A factory interface for creating instances of <see cref="IDbTriggerUtilitiesService"/>.
/// </summary>
public interface IDbTriggerUtilitiesServiceFactory
{
    /// <summary>
    /// Creates a new instance of <see cref="IDbTriggerUtilitiesService"/> for the specified server space.
    /// </summary>
    /// <param name="serverSpace">The server space for which to create the service instance.</param>
    /// <returns>A new instance of <see cref="IDbTriggerUtilitiesService"/>.</returns>
    IDbTriggerUtilitiesService Create(IServerSpace serverSpace);
}
