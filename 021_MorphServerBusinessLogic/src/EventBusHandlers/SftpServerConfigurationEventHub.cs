/*
 * Routes event-bus messages about the SFTP server to the SFTP server service and the SFTP services
 * orchestrator. Turn-on and turn-off requests run the service call through Q and then
 * re-initialise the orchestrator, and server start, space reload and license changes re-initialise
 * or refresh it. Space creation, restart requests and configuration changes look the space up
 * again by name and act only if it is found, taking the SFTP settings either from that space or
 * from the new configuration. Session events go straight to the service, which remounts drives or
 * closes the session.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers;

using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Services;


/// <summary>
///     Hub that contains cross-service logic regarding SFTP Server management
/// </summary>
public sealed class SftpServerConfigurationEventHub(
    IMailboxQueue<EventBase> queue,
    IServerLogger directLogger,
    IEventBusService eventBus,
    ISftpServerService sftpServerService,
    ISpacesService spacesService,
    ISftpServerServicesOrchestrator sftpServerServicesOrchestrator)
    : ValdelioEventHandlerBase<EventBase>(queue, directLogger, eventBus)
{
    private readonly ISftpServerService _sftpServerService = sftpServerService;
    private readonly ISpacesService _spacesService = spacesService;
    private readonly ISftpServerServicesOrchestrator _sftpServerServicesOrchestrator = sftpServerServicesOrchestrator;


    public override async Task HandleAsync(EventBase message)
    {
        // Cases are tried in order and the first matching pattern wins; a message that matches
        // none is ignored.
        switch (message)
        {
            case TurnOffSftpServerAwaitableRequest request:
                await Q(request,
                        async (_, _, _) =>
                        {
                            return await _sftpServerService.DisableServerAsync(60000, request.CancellationToken);
                        });
                // The orchestrator is re-initialised only after Q returns, and it gets
                // CancellationToken.None, so this step is not tied to the request's own token.
                await _sftpServerServicesOrchestrator.InitAsync(CancellationToken.None).ConfigureAwait(false);
                break;
            case TurnOnSftpServerAwaitableRequest request:
                await Q(request, async (_, _, _) => await _sftpServerService.EnableServerAsync(request.CancellationToken));
                await _sftpServerServicesOrchestrator.InitAsync(CancellationToken.None).ConfigureAwait(false);
                break;
            case UserSessionPermissionsChangedEvent
                {
                    SignInScope: var signInScope, UpdatedPermissions: var updatedPermissions, SessionId: var sessionId
                }:
                if (!signInScope.HasScope(FSLogic.Models.UserPermissions.SignInScope.SftpFeature))
                    break;

                // Only sessions whose sign-in scope includes the SFTP feature reach this remount;
                // other permission changes are ignored.
                await _sftpServerService.RemountUserDrivesAsync(sessionId, updatedPermissions, CancellationToken.None);
                break;
            // The restart uses the SFTP settings read from the space as it is now, not data
            // carried by the event; if the space is no longer found, TryGetSpace yields None and
            // nothing happens.
            case SpaceFeatureRestartRequestedEvent { SpaceFeatureType.IsSftpServer: true } restartEvent:
                var gotSpace = _spacesService.TryGetSpace(restartEvent.SpaceName);
                if (FSharpOption<FSLogic.Models.IServerSpace>.get_IsSome(gotSpace))
                    await _sftpServerServicesOrchestrator.RestartAsync(gotSpace.Value,
                        gotSpace.Value.SpaceFeatures.SftpServer).ConfigureAwait(false);
                break;
            case SpaceCreatedEvent createdSpace:
                var space = _spacesService.TryGetSpace(createdSpace.SpaceName);
                if (FSharpOption<FSLogic.Models.IServerSpace>.get_IsSome(space))
                    await _sftpServerServicesOrchestrator
                        .TurnOnOffConfiguration(space.Value, space.Value.SpaceFeatures.SftpServer)
                        .ConfigureAwait(false);
                break;
            // Only the switch from not operating to operating remounts drives for all sessions;
            // any other pair of states matches no case.
            case SftpServerSpaceFeatureStateChanged
            { PrevState.IsOperating: false, NewState.IsOperating: true, }:
                await _sftpServerService.RemountAllSessionsDrivesAsync();
                break;
            case SpaceConfigurationChangedEvent systemConfigurationChangedEvent:
                // A toggle of the enabled flag switches the configuration on or off with the new
                // SFTP settings from the event, not the settings on the looked-up space.
                if (systemConfigurationChangedEvent.New.SpaceFeatures.SftpServer.IsEnabled !=
                    systemConfigurationChangedEvent.Old.SpaceFeatures.SftpServer.IsEnabled)
                {
                    var settingsSpace = _spacesService.TryGetSpace(systemConfigurationChangedEvent.SpaceName);
                    if (FSharpOption<FSLogic.Models.IServerSpace>.get_IsSome(settingsSpace))
                        await _sftpServerServicesOrchestrator
                            .TurnOnOffConfiguration(settingsSpace.Value,
                                systemConfigurationChangedEvent.New.SpaceFeatures.SftpServer).ConfigureAwait(false);
                }

                // The restart below is reached only when SFTP is enabled both before and after the
                // change and the root folder differs. Equal folders always break here: both None
                // passes the new-is-None test, and both Some passes the old-is-Some test. For
                // example, old Some "a" with new Some "b" restarts, and old None with new Some "x"
                // also restarts. Any toggle of IsEnabled breaks, so a toggle never also triggers a
                // restart.
                if (!systemConfigurationChangedEvent.New.SpaceFeatures.SftpServer.IsEnabled
                    || !systemConfigurationChangedEvent.Old.SpaceFeatures.SftpServer.IsEnabled
                    || (Equals(systemConfigurationChangedEvent.Old.SpaceFeatures.SftpServer.RootFolder,
                            systemConfigurationChangedEvent.New.SpaceFeatures.SftpServer.RootFolder)
                        && (!FSharpOption<string>.get_IsNone(systemConfigurationChangedEvent.Old.SpaceFeatures.SftpServer
                                .RootFolder)
                            || !FSharpOption<string>.get_IsSome(systemConfigurationChangedEvent.New.SpaceFeatures
                                .SftpServer.RootFolder))))
                    break;
                // As in the cases above, the space may already be gone, so a missing space is
                // skipped.
                var configGotSpace = _spacesService.TryGetSpace(systemConfigurationChangedEvent.SpaceName);
                if (FSharpOption<FSLogic.Models.IServerSpace>.get_IsSome(configGotSpace))
                    await _sftpServerServicesOrchestrator.RestartAsync(configGotSpace.Value,
                        configGotSpace.Value.SpaceFeatures.SftpServer).ConfigureAwait(false);
                break;
            case ServerCoreServicesStartedEvent:
                await _sftpServerServicesOrchestrator.InitAsync(CancellationToken.None).ConfigureAwait(false);
                // The orchestrator is initialised first and the server is started only afterwards;
                // a space reload re-initialises the orchestrator without starting the server.
                await _sftpServerService.StartServerIfEnabled(CancellationToken.None).ConfigureAwait(false);
                break;
            case SpacesRealoadedEvent:
                await _sftpServerServicesOrchestrator.InitAsync(CancellationToken.None).ConfigureAwait(false);
                break;
            case SpaceDisappearedEvent spaceDisappearedEvent:
                // A space that disappears is unregistered by name only; the space object is not
                // looked up.
                await _sftpServerService.UnregisterSpaceAsync(spaceDisappearedEvent.SpaceName, CancellationToken.None);
                break;
            case UserSessionClosedEvent userSessionClosedEvent:
                await _sftpServerService.CloseSessionAsync(userSessionClosedEvent.Session.Id, CancellationToken.None);
                break;
            // License re-evaluations that did not change the license are ignored.
            case ServerLicenseReEvaluatedEvent { Reason.IsLicenseChanged: true }:
                await _sftpServerServicesOrchestrator.RefreshStatesAsync(CancellationToken.None).ConfigureAwait(false);
                break;
        }
    }


    /// <summary>
    /// Every type matched in HandleAsync appears in this list.
    /// </summary>
    public override Type[] KnownMessageTypes =>
    [
        typeof(SpaceConfigurationChangedEvent),
        typeof(SpaceAppearedEvent),
        typeof(SpaceDisappearedEvent),
        typeof(UserSessionClosedEvent),
        typeof(TurnOffSftpServerAwaitableRequest),
        typeof(TurnOnSftpServerAwaitableRequest),
        typeof(ServerCoreServicesStartedEvent),
        typeof(SpaceFeatureRestartRequestedEvent),
        typeof(SpaceCreatedEvent),
        typeof(SpacesRealoadedEvent),
        typeof(ServerLicenseReEvaluatedEvent),
        typeof(SftpServerSpaceFeatureStateChanged),
        typeof(UserSessionPermissionsChangedEvent)
    ];
}
