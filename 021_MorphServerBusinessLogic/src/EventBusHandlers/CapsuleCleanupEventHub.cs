/*
 * Removes capsules left behind by deleted connectors or users. On server start, and on each
 * connector deletion, a space is reconciled: the ids of the connectors it still has are collected
 * and handed to the housekeeping service's ReconcileConnectorOrphans. A deleted user account
 * triggers deletion of all capsules for that user id. Handling is synchronous, and HandleAsync
 * returns an already completed task.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using Morph.Server.BusinessLogic.Capsules;
    using Morph.Server.BusinessLogic.Interfaces;
    using Morph.Server.FSLogic.EventBusHandlers;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Events.ConnectorEvents;
    using Morph.Server.FSLogic.Events.SpaceEvents;
    using Morph.Server.FSLogic.Events.SystemEvents.Services;
    using Morph.Server.FSLogic.Events.UserEvents;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public sealed class CapsuleCleanupEventHub : QueuedSingleEventHandlerBase<EventBase>
    {
        /// <summary>
        /// Services are set once in the constructor and not reassigned afterwards.
        /// </summary>
        private ICapsuleHousekeepingService _capsuleHousekeepingService;
        private ISpacesManager _spacesManager;
        private ISpaceSharedConnectorsService _sharedConnectorsService;

        public CapsuleCleanupEventHub(
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            ICapsuleHousekeepingService housekeeping,
            ISpacesManager spacesManager,
            ISpaceSharedConnectorsService sharedConnectorsService)
            : base(queue, directLogger, eventBus)
        {
            this._capsuleHousekeepingService = housekeeping;
            this._spacesManager = spacesManager;
            this._sharedConnectorsService = sharedConnectorsService;
        }

        #region Overrides of IEventBusHandler<EventBase>

        public override Task HandleAsync(EventBase message)
        {
            switch (message)
            {
                case ServerStartedEvent serverStartedEvent:
                    this.RunStartupHousekeeping();

                    break;

                case ConnectorDeletedEvent connectorDeletedEvent:
                    this.ReconcileSpace(connectorDeletedEvent.Space);

                    break;

                case UserAccountDeletedEvent userAccountDeletedEvent:
                    // The id is read from the account as it was before deletion; a null or empty
                    // id skips the call, so DeleteAllCapsulesForUser never receives a blank id.
                    var userId = userAccountDeletedEvent.OriginalUserAccount.UserId.AsString();

                    if (!String.IsNullOrEmpty(userId))
                    {
                        this._capsuleHousekeepingService.DeleteAllCapsulesForUser(userId);
                    }

                    break;
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Type[] KnownMessageTypes =>
            new[] { typeof(ServerStartedEvent), typeof(ConnectorDeletedEvent), typeof(UserAccountDeletedEvent) };

        /// <summary>
        /// Startup pass: per-space connector reconcile on every loaded space.(Covers capsules orphaned while the service was off.).
        /// </summary>
        private void RunStartupHousekeeping()
        {
            foreach (var space in this._spacesManager.Spaces)
            {
                this.ReconcileSpace(space);
            }
        }

        private void ReconcileSpace(IServerSpace space)
        {
            // A connector deletion event without a space, or a null entry in the space list, is
            // ignored.
            if (space == null)
            {
                return;
            }

            var listResult = this._sharedConnectorsService.GetDataConnectorsCollection(space);

            // When listing fails, the pass is abandoned with a warning, so
            // ReconcileConnectorOrphans only receives a set built from a successful listing. The
            // space is reconciled again on its next connector deletion or at the next server
            // start.
            if (!listResult.IsOk)
            {
                Morph.CSContracts.Logging.Loggers.WebConsole.Warning(
                    listResult.ErrorValue,
                    "Capsule housekeeping: cannot list connectors for space '{space}' - skipping this pass",
                    space.Name);

                return;
            }

            // Ids are gathered into a set, so duplicates collapse; an empty connector list yields
            // an empty set, which is still passed on.
            var activeIds = new HashSet<Guid>(listResult.ResultValue.Select(x => x.Id));

            this._capsuleHousekeepingService.ReconcileConnectorOrphans(space, activeIds);
        }

        #endregion Overrides of IEventBusHandler<EventBase>
    }
}
