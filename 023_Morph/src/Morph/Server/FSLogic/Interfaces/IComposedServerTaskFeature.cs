/*
 * Bundles the server-task repository, the trigger coordinator, the triggers runtime service and
 * the triggers data store behind one interface, so consumers depend on a single object.
 */
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Composes 
/// </summary>
public interface IComposedServerTaskFeature
{
    IServerTasksRepository ServerTasksRepository { get; }
    ITaskTriggerCoordinator TriggersCoordinator { get; }
    ITriggersRuntimeService TriggersRuntimeService { get; }
    ITriggersDataStore TriggersDataStore { get; }
}
