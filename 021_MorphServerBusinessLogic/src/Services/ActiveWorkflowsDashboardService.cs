/*
 * Builds the active workflows dashboard from the computations collection. With no filter, every
 * active entity is taken. With a filter, only computations in the normalized space are kept, and
 * if a task id is given, only those from that regular task. Results are ordered by start timestamp
 * and wrapped as items.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Journal;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public class ActiveWorkflowsDashboardService : IActiveWorkflowsDashboardService
    {
        private readonly IComputationsCollection _computationsCollection;

        public ActiveWorkflowsDashboardService(IComputationsCollection computationsCollection)
        {
            _computationsCollection = computationsCollection;
        }

        public ActiveWorkflowsDashboard GetDashboard(Microsoft.FSharp.Core.FSharpOption<ActiveWorkflowsFilter> filter)
        {
            return new ActiveWorkflowsDashboard(GetItems(filter));
        }

        private ActiveWorkflowItem[] GetItems(FSharpOption<ActiveWorkflowsFilter> filter)
        {
            return filter.Match(
                f =>
                {
                    // The name is normalized once, outside the predicate, so each computation is
                    // compared by plain string equality with its SpaceNameNormalized.
                    string spaceNameNormalized = SpaceBaseHelper.NormalizeName(f.SpaceName);

                    Func<Computation, bool> match;
                    if (f.TaskId.IsSome())
                    {
                        Guid taskId = f.TaskId.Value;
                        // The task id is matched by equality against a newly built regular-task
                        // source value, so computations from other source kinds do not match.
                        match = x => x.SpaceNameNormalized == spaceNameNormalized
                                     && x.RunSessionSourceType.Equals(RunSessionSourceType.NewRegularTask(taskId));
                    }
                    else
                    {
                        match = x => x.SpaceNameNormalized == spaceNameNormalized;
                    }

                    // Returns the matching entries, which are then read through Value like the
                    // unfiltered result.
                    return _computationsCollection.ActiveWithFilter(match);

                }, () => _computationsCollection.AllActiveEntities())
                .Select(x => x.Value).OrderBy(x => x.StartTimestamp).Select(x => new ActiveWorkflowItem(x)).ToArray();
        }
    }
}
