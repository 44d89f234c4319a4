/*
 * Merges a ComputationChanges batch into a caller-supplied dictionary and the shared
 * allComputations store, yielding each affected computation id. Being an iterator, it applies
 * nothing until the caller enumerates it. The phases then run in turn: additions, removals, the
 * selected computation's action, and finally an optional full replacement. Known ids are updated
 * in place with CopyFrom, and unknown ones are inserted into both dictionaries. Ids that cannot be
 * found trigger RequestFullRefresh rather than an exception. The same id can be yielded by more
 * than one phase.
 */
using Morph.CSContracts.Computations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Morph.DataDrivers.Computations
{
    public partial class ComputationMonitor : INotifyPropertyChanged, IDisposable
    {
        private IEnumerable<string> ApplyChanges(ComputationChanges changes, IDictionary<string, ComputationItem> computations)
        {
            // report all added computations
            var added = changes.GetAdded() ?? Array.Empty<ComputationEntry>();
            foreach (var addition in added)
            {
                // An existing item keeps its identity and only its contents change, so the outer
                // store is written only for new ids.
                if (computations.TryGetValue(addition.GetComputation().ComputationId, out var found))
                {
                    found.CopyFrom(addition.GetComputation(), addition.GetSources());
                }
                else
                {
                    allComputations.AddOrUpdate(addition.GetComputation().ComputationId, addition.GetComputation(), (key, existing) => addition.GetComputation());
                    computations[addition.GetComputation().ComputationId] = addition.GetComputation();
                }
                yield return addition.GetComputation().ComputationId;
            }

            // report all removed computations
            var removed = changes.GetRemoved() ?? Array.Empty<string>();

            foreach (var key in removed)
            {
                // A removal for an unknown id still yields the key, but it requests a full refresh
                // instead of failing.
                if (computations.TryGetValue(key, out var comp))
                {
                    // remove comp.ComputationId from outer dictionary
                    allComputations.TryRemove(key, out var victim);
                    OnComputationRemoved(key);

                    // remove comp.ComputationId from inner dictionary
                    computations.Remove(comp.ComputationId);
                }
                else
                {
                    RequestFullRefresh();
                }
                yield return key;
            }

            // apply the action of the selected computation
            var selected = changes.GetSelected();
            // A null or empty selected id skips this phase entirely. A known id has its action run
            // on the matching item from the inner dictionary.
            if (!string.IsNullOrEmpty(selected?.GetComputationId()))
            {
                if (!computations.TryGetValue(selected.GetComputationId(), out var category))
                {
                    RequestFullRefresh();
                }
                else
                {
                    selected.GetAction().Invoke(category);
                }

                yield return selected.GetComputationId();
            }

            // replace all the computations
            if (changes.GetAll() != null)
            {
                // CLONE outerDictionaryOfComputations
                var remaining = computations.ToDictionary(p => p.Key, p => p.Value);

                // The copy lets stale ids be removed from computations below without altering the
                // collection being iterated. Every id in the new full list is struck from the
                // copy, so only ids absent from the list remain.
                foreach (var entry in changes.GetAll())
                {
                    if (computations.TryGetValue(entry.GetComputation().ComputationId, out var victim))
                    {
                        victim.CopyFrom(entry.GetComputation(), entry.GetSources());
                    }
                    else
                    {
                        allComputations.AddOrUpdate(entry.GetComputation().ComputationId, entry.GetComputation(), (key, existing) => entry.GetComputation());
                        computations[entry.GetComputation().ComputationId] = entry.GetComputation();
                    }
                    remaining.Remove(entry.GetComputation().ComputationId);

                    yield return entry.GetComputation().ComputationId;
                }

                // Each leftover id is dropped from both dictionaries, raises OnComputationRemoved
                // and is yielded, just like an explicit removal.
                foreach (var stale in remaining)
                {
                    allComputations.TryRemove(stale.Key, out var comp);
                    OnComputationRemoved(stale.Key);
                    // remove comp.ComputationId from inner dictionary
                    computations.Remove(stale.Key);
                    yield return stale.Key;
                }

                // The timestamp is set only after the full list has been applied, and only if the
                // caller enumerates this far.
                lastFullUpdate = DateTime.UtcNow;
            }
        }
    }
}
