/*
 * Compares local web tasks with the tasks fetched from the gateway, which arrive as either a
 * dictionary keyed by gateway id or a sync error. It works out each task's sync state and tracks
 * which gateway tasks no local task claims. Evaluate removes each matched id from the shared
 * orphan set, so GetOrphanGatewayWebTasks should run only after every local task has been
 * evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public class WebTaskStateEvaluator
    {
        internal FSharpResult<IDictionary<string, GatewayWebTask>, GatewayWebSyncError> gatewayWebTasksDict;
        internal HashSet<string> orphanWebTasks;

        public WebTaskStateEvaluator(
            FSharpResult<IDictionary<string, GatewayWebTask>, GatewayWebSyncError> gatewayWebTasksDict,
            HashSet<string> orphanWebTasks)
        {
            this.gatewayWebTasksDict = gatewayWebTasksDict;
            this.orphanWebTasks = orphanWebTasks;
        }

        public GatewayWebTask[] GetOrphanGatewayWebTasks()
        {
            // When the fetch failed, no orphans can be known, so an empty array is returned, not
            // an error. Ids in the set that the dictionary lacks are skipped.
            if (gatewayWebTasksDict.IsOk)
            {
                var gatewayWebTaskDict = gatewayWebTasksDict.ResultValue;
                return orphanWebTasks
                    .Select(x => gatewayWebTaskDict.TryGetValue(x, out var gatewayWebTask) ? gatewayWebTask : null)
                    .Where(x => x != null)
                    .ToArray();
            }
            return Array.Empty<GatewayWebTask>();
        }

        public FSharpOption<GatewayWebTask> TryGetGatewayWebTask(GatewayWebTaskFqn gatewayWebTaskFqn)
        {
            if (!gatewayWebTasksDict.IsOk)
            {
                // A failed fetch and an unknown id both give null, meaning None, so a caller
                // cannot tell them apart here.
                return null;
            }

            var gatewayWebTaskDict = gatewayWebTasksDict.ResultValue;
            if (gatewayWebTaskDict.TryGetValue(gatewayWebTaskFqn.externalWebTaskId, out var gatewayWebTask))
            {
                return FSharpOption<GatewayWebTask>.Some(gatewayWebTask);
            }
            return null;
        }

        public WebTaskSyncState Evaluate(WebTaskEntity webTask, FSharpOption<DateTime> syncInProgressSince)
        {
            var gatewayWebTaskIdOpt = webTask.webTaskSync.gatewayWebTaskId;
            // A task with no gateway id was never published, so the fetch result is not consulted;
            // a failed fetch is reported only for tasks that were published.
            if (gatewayWebTaskIdOpt == null)
            {
                return WebTaskSyncState.NotPublished;
            }
            var gatewayWebTaskId = gatewayWebTaskIdOpt.Value;

            if (!gatewayWebTasksDict.IsOk)
            {
                return WebTaskSyncState.NewGatewayRetrievalError(gatewayWebTasksDict.ErrorValue);
            }

            var gatewayWebTaskDict = gatewayWebTasksDict.ResultValue;
            if (!gatewayWebTaskDict.TryGetValue(gatewayWebTaskId, out var gatewayWebTask))
            {
                return WebTaskSyncState.Missing;
            }

            // Only tasks found on the gateway are removed from the orphan set; a Missing task
            // leaves it unchanged.
            orphanWebTasks.Remove(gatewayWebTaskId);

            var syncDate = webTask.webTaskSync.syncDate;
            var syncTag = webTask.webTaskSync.syncTag;
            // Synchronized requires both a recorded sync date and a matching sync tag. A matching
            // tag with no date still gives OutOfSync.
            if (syncDate != null && syncTag.Equals(gatewayWebTask.syncTag))
            {
                return WebTaskSyncState.NewSynchronized(syncDate.Value);
            }
            return WebTaskSyncState.OutOfSync;
        }
    }
}
