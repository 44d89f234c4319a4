/*
 * Async, cancellable key-value store of Cells, scoped by an optional space name passed as an
 * FSharpOption. Callers remember, recall, forget, increment and list keys; OverwriteBehavior
 * decides what a write does to an existing key, MissingKeyBehavior what an increment does on a
 * missing one, and failIfMissing flags do the same for recall and forget.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.MutableStateProvider;
using Morph.FSContracts;

namespace Morph.CSContracts.MutableStates
{
    public interface ISharedMemoryShim
    {
        Task<Cell> Remember(FSharpOption<string> spaceName, ShareMemoryRememberRequest request, CancellationToken token);

        Task<Cell> Remember(FSharpOption<string> spaceName, string key, Cell value, OverwriteBehavior overwriteBehavior, CancellationToken token);
        
        Task<Cell> Recall(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token);
        
        Task<long> Forget(FSharpOption<string> spaceName, string key, bool failIfMissing, CancellationToken token);
        
        /// <summary>
        /// keyPrefix may be null, and offset and maxCount default to 0 when omitted.
        /// </summary>
        Task<List<SharedMemoryListRecord>> List(FSharpOption<string> spaceName, string? keyPrefix, CancellationToken token, int offset = 0, int maxCount = 0);
        
        Task<Cell> Increment(FSharpOption<string> spaceName, string key, Cell value, MissingKeyBehavior missingKeyBehavior, CancellationToken token);

        Task<List<SharedMemoryListRecord>> RecallList(
            FSharpOption<string> spaceName,
            string[] keys,
            SharedMemoryRecallKeyNotFoundOption keyNotFoundOption,
            CancellationToken token);
    }
}
