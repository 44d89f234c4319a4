/*
 * Declares orchestration of per-space web automation modules: an optional module for each space,
 * cancellable start-up and state refresh, applying a configuration through TurnOnOffConfiguration,
 * and restarting a space with a configuration.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpaceWebAutomationServicesOrchestrator
{
    FSharpOption<IWebAutomationServicesFeatureModule> GetForSpace(IServerSpace serverSpace);

    Task InitAsync(CancellationToken cancellationToken);

    Task TurnOnOffConfiguration(IServerSpace space, WebAutomationFeatureConfiguration configuration);

    Task RefreshStatesAsync(CancellationToken cancellationToken);

    Task RestartAsync(IServerSpace spaceValue, WebAutomationFeatureConfiguration configuration);
}
