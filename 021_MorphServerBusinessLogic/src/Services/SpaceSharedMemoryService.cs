/*
 * Gives per-space access to shared memory by turning the optional space name into a server space
 * and passing each call to that space's shared memory service from the mutable state service.
 * Every public method resolves the space through GetSpace first, so an unknown or absent name
 * throws before any state is read or written. Remember, Increment and a successful Forget then
 * enqueue a SharedMemorySetEvent on the event bus pipe once the awaited call has finished. Recall,
 * List, FetchValues and RecallList only read and publish nothing. Each event carries an initiator
 * context that marks this class as a system module.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;

namespace Morph.Server.BusinessLogic.Services
{
    public class SpaceSharedMemoryService : ISharedMemoryShim
    {
        /// <summary>
        /// The mutable state service supplies a separate shared memory service for each space, and
        /// the spaces manager resolves names to spaces for GetSpace.
        /// </summary>
        ISpaceMutableStateService _mutableStateService;
        ISpacesManager _spacesManager;
        /// <summary>
        /// Write notifications go through this pipe after a write has completed, not before it
        /// starts.
        /// </summary>
        IEventBusPipe<SpaceMutableStateService> _eventBusPipe;
        IInitiatorContextFactory _initiatorContextFactory;

        public SpaceSharedMemoryService(ISpaceMutableStateService mutableStateService, ISpacesManager spacesManager,
            IEventBusPipe<SpaceMutableStateService> eventBusPipe, IInitiatorContextFactory initiatorContextFactory)
        {
            _mutableStateService = mutableStateService;
            _spacesManager = spacesManager;
            _eventBusPipe = eventBusPipe;
            _initiatorContextFactory = initiatorContextFactory;
        }

        /// <summary>
        /// Stores the value described by the request under request.Key. The key in the published
        /// event is taken from the request too.
        /// </summary>
        public async Task<Cell> Remember(Microsoft.FSharp.Core.FSharpOption<string> spaceName, ShareMemoryRememberRequest request, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            var initiatorContext = _initiatorContextFactory.ForSystemModule<SpaceSharedMemoryService>();
            var answer = await _mutableStateService.GetSharedMemoryService(space).Remember(spaceName, request, token).ConfigureAwait(false);
            // This runs only if the awaited Remember returned, so a write that throws leaves no
            // event behind.
            _eventBusPipe.EnqueueEvent(new SharedMemorySetEvent(initiatorContext, space, request.Key));
            return answer;
        }

        /// <summary>
        /// Works like the request-based overload, but the key, value and overwrite behaviour are
        /// passed separately and the event uses the key argument.
        /// </summary>
        public async Task<Cell> Remember(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string key, Cell value, OverwriteBehavior overwriteBehavior, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            var initiatorContext = _initiatorContextFactory.ForSystemModule<SpaceSharedMemoryService>();
            var answer = await _mutableStateService.GetSharedMemoryService(space).Remember(spaceName, key, value, overwriteBehavior, token).ConfigureAwait(false);
            _eventBusPipe.EnqueueEvent(new SharedMemorySetEvent(initiatorContext, space, key));
            return answer;
        }

        public async Task<Cell> Recall(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            return await _mutableStateService.GetSharedMemoryService(space).Recall(spaceName, key, failIfMissing, token).ConfigureAwait(false);
        }

        public async Task<long> Forget(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            var initiatorContext = _initiatorContextFactory.ForSystemModule<SpaceSharedMemoryService>();
            // The count returned by the space's service decides whether anything is published.
            var forgettedCount = await _mutableStateService.GetSharedMemoryService(space).Forget(spaceName, key, failIfMissing, token).ConfigureAwait(false);
            
            // When nothing was removed, for example a missing key with failIfMissing false that
            // returns 0, no event goes out. When keys were removed, the same set event as for
            // writes is sent.
            if (forgettedCount > 0)
            {
                _eventBusPipe.EnqueueEvent(new SharedMemorySetEvent(initiatorContext, space, key));
            }
            return forgettedCount;
        }

        /// <summary>
        /// Offset and maxCount reach the space's service unchanged. What 0 means for maxCount is
        /// left to that service.
        /// </summary>
        public async Task<List<SharedMemoryListRecord>> List(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string keyPrefix, CancellationToken token, int offset = 0, int maxCount = 0)
        {
            var space = GetSpace(spaceName);
            return await _mutableStateService.GetSharedMemoryService(space).List(spaceName, keyPrefix, token, offset, maxCount).ConfigureAwait(false);
        }

        public async Task<List<SharedMemoryListRecord>> FetchValues(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string[] keys, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            return await _mutableStateService.GetSharedMemoryService(space).FetchValues(spaceName, keys, token).ConfigureAwait(false);
        }

        public async Task<List<SharedMemoryListRecord>> RecallList(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string[] keys, SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            return await _mutableStateService.GetSharedMemoryService(space).RecallList(spaceName, keys, keyNotFoundOption, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds value to the stored cell for key. missingKeyBehavior is passed down to decide what
        /// happens when the key is absent, and an event is published after the result comes back.
        /// </summary>
        public async Task<Cell> Increment(Microsoft.FSharp.Core.FSharpOption<string> spaceName, string key, Cell value, MissingKeyBehavior missingKeyBehavior, CancellationToken token)
        {
            var space = GetSpace(spaceName);
            if(space is null)
            {
                throw new Exception($"Space '{spaceName}' not found.");
            }
            var initiatorContext = _initiatorContextFactory.ForSystemModule<SpaceSharedMemoryService>();
            var answer = await _mutableStateService.GetSharedMemoryService(space).Increment(spaceName, key, value, missingKeyBehavior, token).ConfigureAwait(false);
            _eventBusPipe.EnqueueEvent(new SharedMemorySetEvent(initiatorContext, space, key));
            return answer;
        }

        /// <summary>
        /// Unwraps the option with a message asking for a well-formed space name, looks the name
        /// up, and turns a null lookup into a "not found" exception. Callers can therefore rely on
        /// a non-null space.
        /// </summary>
        IServerSpace GetSpace(Microsoft.FSharp.Core.FSharpOption<string> spaceName)
        {
            var space = _spacesManager.GetSpace(spaceName.ValueOrThrowException("Server-side execution requires a well-formed space name"));
            if (space is null)
            {
                throw new Exception($"Space '{spaceName}' not found.");
            }
            return space;
        }
    }
}
