using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement;

/// <summary>
/// Keeps the built-in roles of each space (its Default role, which the system user holds, and the Anonymous role
/// while anonymous access is allowed) in step with the space: when a space appears or is created, and when its access
/// settings change, it sends the roles commands' RecreateMissingSpaceRoles for it (nothing else sends it), then rebuilds
/// the identities of the system users, whose permissions in the space that role gives; when a space is deleted,
/// DeleteEntireSpaceRoleAssignments and DeleteEntireSpaceRoles (sent by nothing else either), so that a new space of
/// that name starts without them.
/// </summary>
public sealed class UserAclAutoAssigner(
    IMailboxQueue<SpaceEventBase> queue,
    IServerLogger directLogger,
    IEventBusService eventBus,
    IEventBusPipe<UserAclAutoAssigner> eventBusPipe,
    IInitiatorContextFactory initiatorContextFactory,
    ISpacesManager spacesManager,
    IEvaluatedUserIdentitiesService evaluatedUserIdentitiesService
) : QueuedSingleEventHandlerBase<SpaceEventBase>(queue, directLogger, eventBus)
{
    public override async Task HandleAsync(SpaceEventBase message)
    {
        if (message is SpaceDeletedEvent deleted)
        {
            var system = initiatorContextFactory.ForSystemModule<UserAclAutoAssigner>();
            await eventBusPipe.AwaitEvent(new DeleteEntireSpaceRoleAssignmentsAwaitableCommand(system,
                new DeleteEntireSpaceRoleAssignments(deleted.SpaceName), CancellationToken.None)).ConfigureAwait(false);
            await eventBusPipe.AwaitEvent(new DeleteEntireSpaceRolesAwaitableCommand(system,
                new DeleteEntireSpaceRoles(deleted.SpaceName), CancellationToken.None)).ConfigureAwait(false);
            return;
        }

        var (spaceName, previous) = message switch
        {
            SpaceConfigurationChangedEvent changed => (changed.SpaceName, FSharpOption<ServerSpaceAccessConfig>.Some(changed.Old.AccessConfig)),
            _ => (message.SpaceName, FSharpOption<ServerSpaceAccessConfig>.None),
        };
        var space = spacesManager.GetSpace(spaceName);
        if (space is null)
            return;

        await eventBusPipe.AwaitEvent(new RecreateMissingSpaceRolesAwaitableCommand(initiatorContextFactory.ForSystemModule<UserAclAutoAssigner>(),
            new RecreateMissingRoles(space.Name, space.SpaceAccessConfig, previous), CancellationToken.None)).ConfigureAwait(false);
        await evaluatedUserIdentitiesService.RebuildSystemUsersAsync().ConfigureAwait(false);
    }

    public override Type[] KnownMessageTypes =>
    [
        typeof(SpaceAppearedEvent),
        typeof(SpaceCreatedEvent),
        typeof(SpaceConfigurationChangedEvent),
        typeof(SpaceDeletedEvent)
    ];
}
