/*
 * Manages per-space SFTP feature modules. A lookup by space or by space name returns an F# option,
 * and all active modules can be listed as an array. It also initializes, turns a space's
 * configuration on or off, refreshes states, and restarts a space with a given configuration.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpServerServicesOrchestrator
{
    FSharpOption<ISftpServerServicesFeatureModule> GetForSpace(IServerSpace serverSpace);
    FSharpOption<ISftpServerServicesFeatureModule> GetForSpace(string spaceName);
    ISftpServerServicesFeatureModule[] GetAllActiveFeatures();
    
    Task InitAsync(CancellationToken cancellationToken);
    Task TurnOnOffConfiguration(IServerSpace space, SftpServerFeatureConfiguration configuration);
    Task RefreshStatesAsync(CancellationToken cancellationToken);
    Task RestartAsync(IServerSpace spaceValue, SftpServerFeatureConfiguration configuration);
}
