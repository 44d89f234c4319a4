/*
 * Keeps one initialised CustomApiServerDbContext per space, keyed by normalized space name. GetFor
 * creates the context lazily on the first request for a space and reuses it for any name that
 * normalizes to the same key. A SpaceDeletedEvent, delivered through the queued event-handler
 * base, drops the space's entry.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.DbAccess.CustomApiServerDb;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <inheritdoc cref="IApiServerDbContextProvider"/>
    public class ApiServerDbContextProvider : QueuedSingleEventHandlerBase<EventBase>, IApiServerDbContextProvider
    {
        private readonly ISpacesManager _spacesManager;
        private readonly ISyncReadWriteLockFactory _lockFactory;
        /// <summary>
        /// Keys are always normalized names, in both GetFor and HandleAsync, so a removal hits the
        /// same entry that creation added.
        /// </summary>
        private readonly ConcurrentDictionary<string, CustomApiServerDbContext> _contextBySpaceName = new();

        /// <inheritdoc cref="EventHandlerBase{M}.KnownMessageTypes"/>
        public override Type[] KnownMessageTypes { get; } = { typeof(SpaceDeletedEvent) };

        /// <inheritdoc cref="IApiServerDbContextProvider"/>
        public ApiServerDbContextProvider(
            ISpacesManager spacesManager,
            ISyncReadWriteLockFactory lockFactory,
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus)
            : base(queue, directLogger, eventBus)
        {
            _spacesManager = spacesManager;
            _lockFactory = lockFactory;
        }

        /// <inheritdoc cref="IApiServerDbContextProvider.GetFor"/>
        public CustomApiServerDbContext GetFor(string spaceName)
        {
            spaceName = SpaceBaseHelper.NormalizeName(spaceName);
            // Under concurrent first calls, ConcurrentDictionary.GetOrAdd may run the factory more
            // than once but stores only one result. If the space is missing, the factory throws
            // and nothing is cached, so a later call tries again.
            return _contextBySpaceName.GetOrAdd(spaceName, _ =>
            {
                var space = _spacesManager.GetSpace(spaceName);
                if (space == null)
                    throw new Exception($"Space \"{spaceName}\" not found");

                var context = new CustomApiServerDbContext(space.SpaceRootFolder, _lockFactory);
                context.Init();
                return context;
            });
        }

        public override Task HandleAsync(EventBase message)
        {
            if (message is SpaceDeletedEvent spaceDeletedEvent)
            {
                // Only the cached reference is dropped, and a missing key is ignored. A later
                // GetFor for a space recreated under the same name builds and initialises a new
                // context.
                _contextBySpaceName.TryRemove(SpaceBaseHelper.NormalizeName(spaceDeletedEvent.SpaceName), out _);
            }

            return Task.CompletedTask;
        }
    }
}
