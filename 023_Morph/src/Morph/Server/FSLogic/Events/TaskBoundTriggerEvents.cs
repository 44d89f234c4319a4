using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Events
{
    // What the trigger controllers of a space (scheduler, gateway push) raise about the triggers bound to
    // its tasks: a trigger fired, its model changed, or it failed. The bound trigger hub starts the task,
    // the dashboard shows the change.

    /// <summary>A trigger bound to a task of the space (by its normalized name).</summary>
    [Serializable]
    public abstract class TaskBoundTriggerEventBase : EventBaseWithInitiator
    {
        protected TaskBoundTriggerEventBase()
        {
        }

        protected TaskBoundTriggerEventBase(InitiatorContext initiatorContext, string spaceId)
            : base(initiatorContext)
        {
            this.SpaceId = spaceId;
        }

        public string SpaceId { get; }
    }

    /// <summary>A trigger bound to the task fired: the task is to run.</summary>
    [Serializable]
    public sealed class TaskBoundTriggerRaisedEvent : TaskBoundTriggerEventBase
    {
        public TaskBoundTriggerRaisedEvent(InitiatorContext initiatorContext, string spaceId, Guid taskId, TriggerDataModel triggerDataModel)
            : base(initiatorContext, spaceId)
        {
            this.TaskId = taskId;
            this.TriggerDataModel = triggerDataModel;
        }

        public Guid TaskId { get; }

        public TriggerDataModel TriggerDataModel { get; }
    }

    /// <summary>The state of a trigger bound to the task changed.</summary>
    [Serializable]
    public sealed class TaskBoundTriggerModelChangedEvent : TaskBoundTriggerEventBase
    {
        public TaskBoundTriggerModelChangedEvent(InitiatorContext initiatorContext, string spaceId, Guid taskId, TriggerDataModel triggerDataModel)
            : base(initiatorContext, spaceId)
        {
            this.TaskId = taskId;
            this.TriggerDataModel = triggerDataModel;
        }

        public Guid TaskId { get; }

        public TriggerDataModel TriggerDataModel { get; }
    }

    public sealed partial class TaskBoundTriggerFailedEvent
    {
        /// <summary>A trigger bound to the task failed with the error.</summary>
        public TaskBoundTriggerFailedEvent(InitiatorContext initiatorContext, string spaceId, Guid taskId, TriggerDataModel triggerDataModel,
            TriggerSourceConfiguration configuration, string error)
            : base(initiatorContext, spaceId)
        {
            this.taskId = taskId;
            this.triggerDataModel = triggerDataModel;
            this.configuration = configuration;
            this.error = error;
        }
    }
}
