/*
 * Has the same shape as the SFTP orchestrator, but for per-space task feature modules. It offers
 * F# option lookup by space or name, initialization, turning configuration on or off, refreshing
 * states, and restarting a space.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks;

public interface ISpaceTasksServicesOrchestrator
{
    FSharpOption<SpaceTasksFeatureModule> GetForSpace(IServerSpace serverSpace);
    FSharpOption<SpaceTasksFeatureModule> GetForSpace(string spaceName);
    Task InitAsync(CancellationToken cancellationToken);
    Task TurnOnOffConfiguration(IServerSpace space, TasksFeatureConfiguration configuration);
    /// <summary>
    /// The parameter named none is an ordinary CancellationToken.
    /// </summary>
    Task RefreshStatesAsync(CancellationToken none);
    Task RestartAsync(IServerSpace space, TasksFeatureConfiguration configuration);
}
