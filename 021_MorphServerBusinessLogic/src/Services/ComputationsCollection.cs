using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The computations of all spaces, by computation id, while they run and until their finished state may
    /// be cleaned up (its RemoveAfter has passed).
    /// </summary>
    public class ComputationsCollection : IComputationsCollection
    {
        private readonly ConcurrentDictionary<string, Computation> _computations = new ConcurrentDictionary<string, Computation>();

        public bool TryGet(string computationId, out Computation computationMetadata)
        {
            return _computations.TryGetValue(computationId, out computationMetadata);
        }

        public void Add(Computation computationMetadata)
        {
            if (computationMetadata == null) throw new ArgumentNullException(nameof(computationMetadata));
            if (!_computations.TryAdd(computationMetadata.ComputationId, computationMetadata))
            {
                throw new InvalidOperationException($"Computation '{computationMetadata.ComputationId}' is already registered");
            }

            // Added, a computation leaves its draft (which is never shown) for the queue of its start.
            computationMetadata.SetEnqueuedState();
        }

        public bool TryRemove(string computationId, out Computation computationMetadata)
        {
            return _computations.TryRemove(computationId, out computationMetadata);
        }

        public IEnumerable<KeyValuePair<string, Computation>> AllActiveEntities()
        {
            RemoveExpired();
            return _computations.ToArray();
        }

        public IEnumerable<KeyValuePair<string, Computation>> ActiveWithFilter(Func<Computation, bool> filter)
        {
            return AllActiveEntities().Where(x => filter(x.Value)).ToArray();
        }

        public int GetActiveCountPerEventSource(string spaceNameNormalized, RunSessionSourceType eventSource)
        {
            return _computations.Values.Count(x => x.SpaceNameNormalized == spaceNameNormalized
                                                   && Equals(x.RunSessionSourceType, eventSource)
                                                   && x.ComputationState.IsRunning);
        }

        public Computation[] Search(ComputationsSearchFilter filter)
        {
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            IEnumerable<Computation> found = AllActiveEntities().Select(x => x.Value);
            if (filter.SpaceNameNormalized != null)
                found = found.Where(x => x.SpaceNameNormalized == filter.SpaceNameNormalized.Value);
            if (filter.RunSessionSource != null)
                found = found.Where(x => Equals(x.RunSessionSourceType, filter.RunSessionSource.Value));
            if (filter.ComputationType != null)
                found = found.Where(x => x.ComputationType == filter.ComputationType.Value);
            if (filter.UserId != null)
                found = found.Where(x => Equals(x.InitiatorContext.UserIdentity?.UserId, filter.UserId.Value));
            if (filter.IsRunning != null)
                found = found.Where(x => x.ComputationState.IsRunning == filter.IsRunning.Value);
            if (filter.ResultId != null)
                found = found.Where(x => x.ComputationState is ComputationState.Success success
                                         && success.Payload is ComputationResultSuccessPayload.DatasetRef dataset
                                         && dataset.resultId == filter.ResultId.Value);
            found = found.OrderBy(x => x.StartTimestamp);
            if (filter.Limit != null)
                found = found.Take(filter.Limit.Value);
            return found.ToArray();
        }

        /// <summary>
        /// A computation whose state may be cleaned up is dropped.
        /// </summary>
        private void RemoveExpired()
        {
            var now = DateTime.UtcNow;
            foreach (var item in _computations.ToArray())
            {
                if (item.Value.ComputationState.IsAbleToCleanup(now))
                {
                    _computations.TryRemove(item.Key, out _);
                }
            }
        }
    }
}
