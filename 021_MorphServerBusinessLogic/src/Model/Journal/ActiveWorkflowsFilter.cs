/*
 * Filter for active workflows: a required space name and an optional task id. A null space name is
 * rejected, while TaskId may be None.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Model.Journal
{
    public sealed class ActiveWorkflowsFilter
    {
        public string SpaceName { get; }
        public FSharpOption<Guid> TaskId { get; }

        public ActiveWorkflowsFilter(string spaceName, FSharpOption<Guid> taskId)
        {
            SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            TaskId = taskId;
        }
    }
}
