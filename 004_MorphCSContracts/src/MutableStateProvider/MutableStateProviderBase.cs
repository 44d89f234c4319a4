/*
 * Defines the contract for stores of mutable states keyed by connector, type and dynamic id.
 * Subclasses supply reading, writing, deletion, snapshots and merging. The base adds a
 * per-instance transient cache and ListStates, which gathers results by calling the subclass's
 * GetStatesListPage repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.MutableStateProvider
{
    public abstract class MutableStateProviderBase
    {
        /// <summary>
        /// Created with the provider and exposed through TransientCache; the base itself never
        /// reads or writes it.
        /// </summary>
        private readonly MutableStateCache _transientCache = new MutableStateCache();

        protected MutableStateProviderBase()
        {
        }

        /// <summary>
        /// Get transient state cache object
        /// </summary>
        public MutableStateCache TransientCache => this._transientCache;

        /// <summary>
        /// Initialize mutable state provider
        /// </summary>
        public abstract Task<bool> Initialize(CancellationToken token);

        public abstract Task<TMutableState> GetState<TMutableState>(Guid connectorId, string dynamicId, bool allowCache, CancellationToken token)
            where TMutableState : MutableState;

        public abstract Task<MutableState> GetState(Guid connectorId, string typeId, string dynamicId, bool allowCache, CancellationToken token);

        public abstract Task<List<Tuple<string, TMutableState>>> GetStates<TMutableState>(Guid connectorId, string[] dynamicIds, bool allowCache, CancellationToken token)
            where TMutableState : MutableState;

        public abstract Task<long> DeleteStates(Guid connectorId, CancellationToken token);
        public abstract Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token);

        /// <summary>
        /// Returns paginated list of states
        /// </summary>
        public async Task<List<Tuple<MutableStateCompositeKey, MutableState>>> ListStates(Guid connectorId, string typeId, string dynamicIdPrefix, int startOffset, int maxCount, CancellationToken token)
        {
            var result = new List<Tuple<MutableStateCompositeKey, MutableState>>();
            int currentOffset = startOffset;
            // A maxCount of zero means no limit and keeps 300 per page; otherwise pages shrink to
            // maxCount when smaller.
            int pageSize = 300;
            if (maxCount != 0)
                pageSize = Math.Min(pageSize, maxCount);

            (List<Tuple<MutableStateCompositeKey, MutableState>>, bool hasMore) page;
            do
            {
                token.ThrowIfCancellationRequested();

                page = await this.GetStatesListPage(connectorId, typeId, dynamicIdPrefix, currentOffset, pageSize, token);
                // Trims the page to the remaining quota: with maxCount 500 and pages of 300, the
                // first page adds 300 and the second adds only 200.
                var pageData = maxCount == 0 ? page.Item1 : page.Item1.Take(maxCount - result.Count);
                int previousOffset = result.Count;
                result.AddRange(pageData);
                // The offset advances by the rows actually added, not by pageSize, so a short page
                // is followed by a request starting just after it.
                currentOffset += (result.Count - previousOffset);
            } while ((maxCount == 0 || result.Count < maxCount) && page.hasMore);

            return result;
        }

        protected abstract Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool hasMore)> GetStatesListPage(Guid connectorId, string typeId,
            string dynamicIdPrefix, int startOffset, int maxCount, CancellationToken token);

        public abstract Task<MutableState> SetState(MutableState state, Guid connectorId, string dynamicId, OverwriteBehavior overwriteBehavior, CancellationToken token,
            UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer);


        public abstract Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token);


        public abstract bool CanBeMerged { get; }
        public abstract bool CanBeDetached { get; }

        public abstract bool IsAvailable { get; }

        public abstract Task<MutableStateProviderBase> Merge(MutableStateProviderBase targetProvider, CancellationToken token);
    }
}
