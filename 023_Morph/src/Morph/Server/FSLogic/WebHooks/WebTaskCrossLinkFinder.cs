/*
 * Finds the other web tasks that share a web task's external project, using a lookup grouped by
 * project id and a dictionary of tasks keyed by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public class WebTaskCrossLinkFinder
    {
        internal IDictionary<WebTaskId, WebTaskEntity> webTasksDict;
        internal IDictionary<string, IGrouping<string, WebTaskEntity>> sameProjectLookupDict;

        public WebTaskCrossLinkFinder(IDictionary<WebTaskId, WebTaskEntity> webTasksDict, IDictionary<string, IGrouping<string, WebTaskEntity>> sameProjectLookupDict)
        {
            this.webTasksDict = webTasksDict;
            this.sameProjectLookupDict = sameProjectLookupDict;
        }

        public WebTaskCrossLinks FindCrossLinks(WebTaskEntity webTask)
        {
            WebTaskEntity[] sameProjectWebTasksArr;
            var externalProjectId = webTask.fqn.externalProjectId;
            if (externalProjectId != null
                && sameProjectLookupDict.TryGetValue(externalProjectId.Value, out var webTasksSequenceGroupedByProject))
            {
                // The task itself is left out by id, and each grouped entry is swapped for the
                // entity stored under its id in webTasksDict. Entries missing from that dictionary
                // are dropped, so a group of three that holds the task and one unknown id yields
                // one link.
                sameProjectWebTasksArr = webTasksSequenceGroupedByProject
                    .Where(_webTask => !webTask.id.Equals(_webTask.id))
                    .Select(x => webTasksDict.TryGetValue(x.id, out var linked) ? linked : null)
                    .Where(x => x != null)
                    .ToArray();
            }
            else
            {
                // A task with no external project id, or one whose project has no group, gets an
                // empty set of links.
                sameProjectWebTasksArr = Array.Empty<WebTaskEntity>();
            }

            return new WebTaskCrossLinks(webTask.id, sameProjectWebTasksArr);
        }
    }
}
