using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Events
{
    // The events of the tasks of a space that the web console raises when a user changes, runs or stops
    // a task, and that the dashboards, the failed computations list and the journal handle. Each is
    // journalled under its own type name.

    /// <summary>
    /// A user's action on one task of a space: the space, the task and the task's project where it is known.
    /// </summary>
    [Serializable]
    public abstract class TaskActionEventBase : UserActionsSpaceRelatedEvent, IHasProjectDetails
    {
        protected TaskActionEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(eventName, initiatorContext, space)
        {
            this.TaskId = taskId;
            this.ProjectDetails = projectDetails;
        }

        public IServerSpace Space => this.space;

        public Guid TaskId { get; }

        public FSharpOption<ProjectDetails> ProjectDetails { get; }

        public override EventSourceType EventSource => EventSourceType.NewRegularTask(this.TaskId);
    }

    [Serializable]
    public sealed class TaskCreatedEvent : TaskActionEventBase
    {
        public TaskCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskCreatedEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    [Serializable]
    public sealed class TaskUpdatedEvent : TaskActionEventBase
    {
        public TaskUpdatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskUpdatedEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskUpdatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    [Serializable]
    public sealed class TaskDeletedEvent : TaskActionEventBase
    {
        public TaskDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskDeletedEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    [Serializable]
    public sealed class TaskEnabledEvent : TaskActionEventBase
    {
        public TaskEnabledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskEnabledEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskEnabledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    [Serializable]
    public sealed class TaskDisabledEvent : TaskActionEventBase
    {
        public TaskDisabledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskDisabledEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskDisabledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    /// <summary>A run of the task was started (by a user, a trigger or the scheduler: see the initiator).</summary>
    [Serializable]
    public sealed class TaskTriggeredEvent : TaskActionEventBase
    {
        public TaskTriggeredEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskTriggeredEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskTriggeredEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    /// <summary>A run of the task was cancelled.</summary>
    [Serializable]
    public sealed class TaskCanceledEvent : TaskActionEventBase
    {
        public TaskCanceledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, FSharpOption<ProjectDetails> projectDetails)
            : base(nameof(TaskCanceledEvent), initiatorContext, space, taskId, projectDetails) { }

        public TaskCanceledEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ProjectDetails projectDetails)
            : this(initiatorContext, space, taskId, FSharpOption<ProjectDetails>.Some(projectDetails)) { }
    }

    /// <summary>The task was moved to another group (or out of one) by a rename or delete of its group.</summary>
    [Serializable]
    public sealed class TaskGroupChangedChangedEvent : TaskActionEventBase
    {
        public TaskGroupChangedChangedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId)
            : base(nameof(TaskGroupChangedChangedEvent), initiatorContext, space, taskId, FSharpOption<ProjectDetails>.None) { }
    }

    /// <summary>A trigger of the task was created, changed or removed: the task and the trigger configuration.</summary>
    [Serializable]
    public abstract class TaskTriggerActionEventBase : TaskActionEventBase
    {
        protected TaskTriggerActionEventBase(string eventName, InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ServerJob job,
            TriggerSourceConfiguration configuration)
            : base(eventName, initiatorContext, space, taskId, FSharpOption<ProjectDetails>.None)
        {
            this.Job = job;
            this.Configuration = configuration;
        }

        public ServerJob Job { get; }

        public TriggerSourceConfiguration Configuration { get; }
    }

    [Serializable]
    public sealed class TaskTriggerCreatedEvent : TaskTriggerActionEventBase
    {
        public TaskTriggerCreatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ServerJob job, TriggerSourceConfiguration configuration)
            : base(nameof(TaskTriggerCreatedEvent), initiatorContext, space, taskId, job, configuration) { }
    }

    [Serializable]
    public sealed class TaskTriggerUpdatedEvent : TaskTriggerActionEventBase
    {
        public TaskTriggerUpdatedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ServerJob job, TriggerSourceConfiguration configuration)
            : base(nameof(TaskTriggerUpdatedEvent), initiatorContext, space, taskId, job, configuration) { }
    }

    [Serializable]
    public sealed class TaskTriggerDeletedEvent : TaskTriggerActionEventBase
    {
        public TaskTriggerDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, Guid taskId, ServerJob job, TriggerSourceConfiguration configuration)
            : base(nameof(TaskTriggerDeletedEvent), initiatorContext, space, taskId, job, configuration) { }
    }

    /// <summary>
    /// The task groups of the space changed (moved, renamed, removed, or made or emptied by a task change):
    /// the groups now.
    /// </summary>
    [Serializable]
    public sealed class TaskGroupsMultipleChangesEvent : UserActionsSpaceRelatedEvent
    {
        public TaskGroupsMultipleChangesEvent(InitiatorContext initiatorContext, IServerSpace space, SpaceTaskGroups taskGroups)
            : base(nameof(TaskGroupsMultipleChangesEvent), initiatorContext, space)
        {
            this.TaskGroups = taskGroups;
        }

        public IServerSpace Space => this.space;

        public SpaceTaskGroups TaskGroups { get; }

        /// <summary>The groups belong to the space as a whole, not to one task.</summary>
        public override EventSourceType EventSource => EventSourceType.SystemDefault();
    }

    /// <summary>The tasks of the space were read again from their files.</summary>
    [Serializable]
    public sealed class SpaceTasksReloadedEvent : SpaceEventBase
    {
        public SpaceTasksReloadedEvent(string spaceName)
            : base(spaceName)
        {
        }
    }
}
