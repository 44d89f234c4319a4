using System;
using Newtonsoft.Json.Linq;

namespace Morph.Server.Sdk.Model
{
    /// <summary>The tasks of a space (GET space/{space}/tasks).</summary>
    public class SpaceTasksList
    {
        public SpaceTasksListItem[] Items { get; set; } = Array.Empty<SpaceTasksListItem>();
    }

    /// <summary>
    /// A task of the space list. Members the server does not send keep their defaults; the ones a reader takes
    /// without a check (the link, names and tags) are never null, the optional settings (cleanup, memory limit,
    /// security) are null when not set.
    /// </summary>
    public class SpaceTasksListItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public SpaceTaskLink DocumentationLink { get; set; } = new SpaceTaskLink();
        public bool Enabled { get; set; }
        public bool IsDraft { get; set; }
        public Guid? PublishedId { get; set; }
        public string PublishedName { get; set; }
        public Guid? PublishedBy { get; set; }
        public DateTime? PublishedAt { get; set; }
        public bool IsScheduled { get; set; }
        public bool IsSubscribed { get; set; }
        public SpaceTaskCleanup Cleanup { get; set; }
        public SpaceTaskMemoryLimit MemoryLimited { get; set; }
        public string[] AllowedDatasetNames { get; set; } = Array.Empty<string>();
        public SpaceTaskTag[] Tags { get; set; } = Array.Empty<SpaceTaskTag>();
        /// <summary>The task's security settings as the server sent them.</summary>
        public JToken Security { get; set; }
    }

    /// <summary>A task of the list with its published configuration (inputs and outputs as the server sent them).</summary>
    public class SpaceTasksListItemWithConfiguration : SpaceTasksListItem
    {
        public string Directive { get; set; }
        public string UserDescription { get; set; }
        public string PublishedVersion { get; set; }
        public JToken[] Inputs { get; set; } = Array.Empty<JToken>();
        public SpaceTaskOutputs Outputs { get; set; } = new SpaceTaskOutputs();
    }

    public class SpaceTaskLink
    {
        public string Url { get; set; }
        public string Label { get; set; }
    }

    public class SpaceTaskCleanup
    {
        public string Type { get; set; }
    }

    public class SpaceTaskMemoryLimit
    {
        public long? Max { get; set; }
    }

    public class SpaceTaskTag
    {
        public Guid Id { get; set; }
    }

    public class SpaceTaskOutputs
    {
        public JToken[] Variables { get; set; } = Array.Empty<JToken>();
        public JToken[] Datasets { get; set; } = Array.Empty<JToken>();
        public JToken[] Dashboards { get; set; } = Array.Empty<JToken>();
        public JToken[] Files { get; set; } = Array.Empty<JToken>();
    }

    /// <summary>One task (GET space/{space}/tasks/{id}).</summary>
    public class SpaceTask
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>A computation as the server reports it (its id, state and project).</summary>
    public class ComputationDetailedItem
    {
        public string ComputationId { get; set; }
        public ComputationState State { get; set; }
        public ComputationProjectDetails ProjectDetails { get; set; } = new ComputationProjectDetails();
    }

    public class ComputationProjectDetails
    {
        public string ProjectName { get; set; }
        public string ProjectPath { get; set; }
    }

    /// <summary>
    /// The state of a computation: running (starting, quarantining, transferring uploads, running, stopping),
    /// finished with the token its result is read by, or another end (success, failure, cancellation).
    /// </summary>
    public abstract class ComputationState
    {
        public abstract bool IsRunning { get; }

        public sealed class Running : ComputationState
        {
            public override bool IsRunning => true;
        }

        public sealed class Finished : ComputationState
        {
            public string ResultObtainingToken { get; set; }

            public override bool IsRunning => false;
        }

        public sealed class Ended : ComputationState
        {
            /// <summary>The state's name as the server sent it.</summary>
            public string Type { get; set; }

            public override bool IsRunning => false;
        }
    }

    /// <summary>The result of a finished task run (GET space/{space}/workflows-result/{token}/details).</summary>
    public class WorkflowResultDetails
    {
        public WorkflowResultCode Result { get; set; }
        public System.Collections.Generic.List<WorkflowResultError> Errors { get; set; } = new System.Collections.Generic.List<WorkflowResultError>();
    }

    public class WorkflowResultError
    {
        public string Description { get; set; }
        public string Location { get; set; }
    }

    /// <summary>How a task run ended: the server's Success, Failure (with errors), Canceled...; any other end (a time-out) is Failed.</summary>
    public enum WorkflowResultCode
    {
        Success,
        Errors,
        Failed,
        Cancelled
    }
}
