using System.Collections.Generic;

namespace Morph.Server.Sdk.Model.Commands
{
    /// <summary>
    /// What the server found when it checked the tasks of a space that run a project file: the tasks that name
    /// parameters the project no longer has. An empty list means every task can start.
    /// </summary>
    public class ValidateTasksResult
    {
        public List<FailedTaskInfo> FailedTasks { get; set; } = new List<FailedTaskInfo>();

        /// <summary>The server's summary of the missing parameters; empty when no task failed.</summary>
        public string Message { get; set; }
    }

    /// <summary>A task that would fail to start, and why.</summary>
    public class FailedTaskInfo
    {
        public string TaskId { get; set; }

        public string Message { get; set; }
    }
}
