/*
 * Stands in for shared memory when none is configured, keeping nothing between calls. Writes and
 * increments hand the given value straight back. Reads return Cell.Nothing, Forget reports zero
 * removals, and listing calls return empty lists. The space name and cancellation token are never
 * consulted, and calls need no particular order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.MutableStateProvider;

namespace Morph.CSContracts.MutableStates
{
    /// <summary>
    /// This class serves as global (shared across the whole application)
    /// implementation of shared memory that does nothing -
    /// it serves as passthrough - 
    /// as a way of handling "NoSharedMemory" case in a certain workflow.
    /// </summary>
    public class NoSharedMemory
        : ISharedMemoryShim
    {
        /// <summary>
        /// Extra instances can still be built, and they behave exactly like Instance because the
        /// class has no fields.
        /// </summary>
        public NoSharedMemory()
        {
        }

        /// <summary>
        /// Built once when the type initializes and handed out by Instance to every caller.
        /// </summary>
        private static readonly ISharedMemoryShim instance = new NoSharedMemory();

        public static ISharedMemoryShim Instance
        {
            get
            {
                return instance;
            }
        }

        public Task<Morph.FSContracts.Cell> Remember(
            FSharpOption<string> spaceName
            , ShareMemoryRememberRequest request
            , CancellationToken token
            )
        {
            // Only echoes request.Value, so a later Recall of the same key still yields
            // Cell.Nothing.
            return Task.FromResult(request.Value);
        }

        public Task<Morph.FSContracts.Cell> Remember(FSharpOption<string> spaceName
            , string key
            , Morph.FSContracts.Cell value
            , MutableStateProvider.OverwriteBehavior overwriteBehavior
            , CancellationToken token)
        {
            // The key and overwriteBehavior are not consulted.
            return Task.FromResult(value);
        }

        public Task<Morph.FSContracts.Cell> Recall(FSharpOption<string> spaceName
            , string key
            , bool failIfMissing
            , CancellationToken token)
        {
            // Every key reads as missing, and even with failIfMissing true no failure is raised.
            return Task.FromResult(Morph.FSContracts.Cell.Nothing);
        }

        public Task<long> Forget(FSharpOption<string> spaceName
            , string key
            , bool failIfMissing
            , CancellationToken token)
        {
            // Nothing is stored, so the removed count is always 0.
            return Task.FromResult(0L);
        }

        public Task<List<SharedMemoryListRecord>> List(
            FSharpOption<string> spaceName
            , string keyPrefix
            , CancellationToken token
            , int offset = 0
            , int maxCount = 0
            )
        {
            // offset and maxCount are unused, and each call returns a fresh empty list.
            return Task.FromResult(new List<SharedMemoryListRecord>());
        }

        public Task<Morph.FSContracts.Cell> Increment(
            FSharpOption<string> spaceName
            , string key
            , Morph.FSContracts.Cell value
            , MutableStateProvider.MissingKeyBehavior missingKeyBehavior
            , CancellationToken token)
        {
            // Returns value unchanged, so incrementing by 5 yields 5 however many times it is
            // called.
            return Task.FromResult(value);
        }


        public Task<List<SharedMemoryListRecord>> RecallList(
            FSharpOption<string> spaceName
            , string[] keys
            , SharedMemoryRecallKeyNotFoundOption keyNotFoundOption
            , CancellationToken token)
        {
            // Empty even when keys is non-empty, and keyNotFoundOption is not consulted.
            return Task.FromResult(new List<SharedMemoryListRecord>());
        }
    }
}
