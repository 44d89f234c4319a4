/*
 * Keeps, per space, the latest failed or timed-out computation for each task key, and raises
 * events as entries come and go. Entries live in a two-level concurrent map: the normalized space
 * name first, then a key built from the run source plus, for real users, the user id. Process adds
 * or replaces entries on failure and removes them on success. The Dismiss methods and GetBySpace
 * read or remove entries on request. Every add or removal goes through the trigger helpers, except
 * DismissAllSpace, which drops a space without events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.UserIdentities;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic
{
    public class FailedComputationsManager : IFailedComputationsManager
    {
        /// <summary>
        /// Builds the slot key for one failure. Source key K with a real user U gives "K_U", and
        /// any other identity gives just "K". Different real users of the same task therefore keep
        /// separate failures, while all non-real initiators of a task share one slot.
        /// </summary>
        protected string ComposeTaskKey(RunSessionSourceType runSessionSourceType, InitiatorContext initiatorContext)
        {
            if(initiatorContext.UserIdentity is RealUserIdentity realUserIdentity)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append(runSessionSourceType.AsKeyValue);
                sb.Append("_");
                sb.Append(realUserIdentity.UserId.AsString());
                return sb.ToString();
            }
            else
            {
                return runSessionSourceType.AsKeyValue;
            }
        }

        public FailedComputation[] GetBySpace(string spaceName, FSharpOption<UserId> userId)
        {
            if (spaceName is null)
            {
                throw new ArgumentNullException(nameof(spaceName));
            }

            spaceName = SpaceBaseHelper.NormalizeName(spaceName);

            if (_dictionary.TryGetValue(spaceName, out ConcurrentDictionary<string, FailedComputation> failedComputations))
            {
                var filtered = failedComputations.AsEnumerable();

                // With no user id, all entries of the space are returned. With one, only entries
                // whose initiator's user id equals it are kept.
                userId.MatchSome(
                    auserId =>
                    {
                        filtered = filtered.Where(
                            x => x.Value.InitiatorContext.UserIdentity.UserId.Equals(auserId));
                    }
                );
                return filtered.Select(x => x.Value).ToArray();
            }
            // An unknown space gives an empty array, not null.
            return new FailedComputation[0];
        }

        /// <summary>
        /// The outer key is the normalized space name and the inner key is ComposeTaskKey's result,
        /// so each inner slot holds at most one failure.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, FailedComputation>> _dictionary
            = new ConcurrentDictionary<string, ConcurrentDictionary<string, FailedComputation>>();

        public event EventHandler<FailedComputationAppearedEventArgs> FailedComputationAppeared;
        public event EventHandler<FailedComputationDisappearedEventArgs> FailedComputationDisappeared;

        /// <summary>
        /// Handler exceptions are swallowed so a throwing subscriber cannot stop Process or the
        /// dismiss methods midway. TriggerItemRemoved does the same.
        /// </summary>
        private void TriggerItemAdded(FailedComputation failedComputation)
        {
            try
            {
                FailedComputationAppeared?.Invoke(this, new FailedComputationAppearedEventArgs(failedComputation));
            }
            catch { }
        }

        private void TriggerItemRemoved(FailedComputation[] values)
        {
            try
            {
                FailedComputationDisappeared?.Invoke(this, new FailedComputationDisappearedEventArgs(values));
            }
            catch { }
        }

        public void Process(ComputationFinishedEvent computationFinishedEvent)
        {
            if (computationFinishedEvent is null)
            {
                throw new ArgumentNullException(nameof(computationFinishedEvent));
            }

            if (string.IsNullOrWhiteSpace(computationFinishedEvent.SpaceName))
            {
                throw new ArgumentException("computationMetadata.SpaceName is null or empty");
            }

            string spaceName = SpaceBaseHelper.NormalizeName(computationFinishedEvent.SpaceName);

            // get ConcurrentDictionary of given space:
            if (!_dictionary.TryGetValue(spaceName, out ConcurrentDictionary<string, FailedComputation> dictionary))
            {
                // create and append such dictionary:
                dictionary = new ConcurrentDictionary<string, FailedComputation>();
                // If two threads create an inner dictionary for the same space at once, GetOrAdd
                // returns whichever one won, so both write to the same map.
                dictionary = _dictionary.GetOrAdd(spaceName, dictionary);
            }

            var taskKey = ComposeTaskKey(computationFinishedEvent.RunSessionSource, computationFinishedEvent.InitiatorContext);

            // process failed or timed out
            if (computationFinishedEvent.Result.IsFailure || computationFinishedEvent.Result.IsTimedOut)
            {
                // replace with the new one:
                var failedComputation = FailedComputationDetailsBuilder.BuildFrom(computationFinishedEvent);

                // remove prev if exists:
                if (dictionary.TryRemove(taskKey, out FailedComputation prevItem))
                {
                    // A replaced failure is reported as removed before the new one is reported as
                    // added. Listeners therefore see Disappeared and then Appeared for the same
                    // key.
                    TriggerItemRemoved(new[] { prevItem });
                }

                // add or update new:
                dictionary[taskKey] = failedComputation;
                TriggerItemAdded(failedComputation);
            }
            // success completion removes the failure automatically, except for scheduler triggers
            else if (computationFinishedEvent.Result.IsSuccess)
            {
                // Removal is skipped only when the initiator is a System initiator whose subtype
                // is Scheduler. Results that are neither failure, timeout nor success leave the
                // map unchanged.
                if ((!(computationFinishedEvent.InitiatorContext.Initiator is InitiatorType.System sys) || !(sys.e.Subtype is InitiatorSystemSubtype.Scheduler))
                    && dictionary.TryRemove(taskKey, out FailedComputation failedComputation))
                {
                    TriggerItemRemoved(new[] { failedComputation });
                }
                else
                {
                    // do NOT autoremove, wait for user confirmation to dismiss
                }
            }
        }

        public void DismissByComputationId(string spaceName, string computationId)
        {
            if (computationId is null)
            {
                throw new ArgumentNullException(nameof(computationId));
            }

            spaceName = SpaceBaseHelper.NormalizeName(spaceName);

            if (_dictionary.TryGetValue(spaceName, out ConcurrentDictionary<string, FailedComputation> dictionary))
            {
                // Scans the space's entries one by one and takes the first whose computation id
                // matches. A miss yields a default pair with a null key, which the next check
                // guards against.
                var item = dictionary.FirstOrDefault(x => x.Value.ComputationId == computationId);
                if (item.Key is not null
                    && dictionary.TryRemove(item.Key, out FailedComputation removedItem))
                {
                    TriggerItemRemoved(new[] { removedItem });
                }
            }
        }

        public void DismissByTask(string spaceName, Guid taskId)
        {
            spaceName = SpaceBaseHelper.NormalizeName(spaceName);

            if (_dictionary.TryGetValue(spaceName, out ConcurrentDictionary<string, FailedComputation> dictionary))
            {
                // Matches on the stored TaskId rather than on the key, so it removes the failures
                // of every initiator for that task. The array snapshot allows removal while
                // iterating.
                var forDeletion = dictionary.Where(x => x.Value.TaskId == taskId).ToArray();
                foreach (var item in forDeletion)
                {
                    List<FailedComputation> removedItems = new List<FailedComputation>();
                    if (dictionary.TryRemove(item.Key, out FailedComputation removedItem))
                    {
                        removedItems.Add(removedItem);
                    }
                    // Raises one event per matched entry, and if another thread removed that entry
                    // first, the event carries an empty array.
                    TriggerItemRemoved(removedItems.ToArray());
                }
            }
        }

        public void DismissByTaskWithInitiator(string spaceName, Guid taskId, InitiatorContext initiatorContext)
        {
            spaceName = SpaceBaseHelper.NormalizeName(spaceName);

            if (_dictionary.TryGetValue(spaceName, out ConcurrentDictionary<string, FailedComputation> dictionary))
            {
                // Rebuilds only the key of a regular task, so failures stored under other source
                // types are never matched here.
                var taskKey = ComposeTaskKey(RunSessionSourceType.NewRegularTask(taskId), initiatorContext);
                if (dictionary.TryRemove(taskKey, out FailedComputation removedItem))
                {
                    TriggerItemRemoved(new[] { removedItem });
                }
            }
        }

        public void DismissAllSpace(string spaceName)
        {
            spaceName = SpaceBaseHelper.NormalizeName(spaceName);
            // No Disappeared event is raised for the dropped entries.
            _dictionary.TryRemove(spaceName, out ConcurrentDictionary<string, FailedComputation> _);
        }
    }
    }
