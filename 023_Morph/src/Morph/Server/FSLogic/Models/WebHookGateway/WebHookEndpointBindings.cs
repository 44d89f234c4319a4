using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The task of a space a gateway web hook endpoint is bound to (an F# record; its fields are read as
    /// spaceName, taskId and taskName by the bindings repository).
    /// </summary>
    [Serializable]
    public sealed class BoundTask
    {
        internal readonly string spaceName;
        internal readonly Guid taskId;
        internal readonly string taskName;

        public BoundTask(string spaceName, Guid taskId, string taskName)
        {
            this.spaceName = spaceName;
            this.taskId = taskId;
            this.taskName = taskName;
        }

        public string SpaceName => this.spaceName;

        public Guid TaskId => this.taskId;

        public string TaskName => this.taskName;
    }

    /// <summary>
    /// What a push received on a gateway web hook endpoint does (an F# union): nothing, start the bound task,
    /// or nothing while the binding to the task is kept (disabled).
    /// </summary>
    [Serializable]
    public abstract class OnPushReceivedAction
    {
        public static class Tags
        {
            public const int Nothing = 0;
            public const int TriggerTask = 1;
            public const int DisabledBoundTask = 2;
        }

        private static readonly OnPushReceivedAction _unique_Nothing = new _Nothing();

        private OnPushReceivedAction()
        {
        }

        public abstract int Tag { get; }

        public static OnPushReceivedAction Nothing => _unique_Nothing;

        public static OnPushReceivedAction NewTriggerTask(BoundTask boundTask) => new TriggerTask(boundTask);

        public static OnPushReceivedAction NewDisabledBoundTask(BoundTask boundTask) => new DisabledBoundTask(boundTask);

        public bool IsNothing => this.Tag == Tags.Nothing;

        public bool IsTriggerTask => this.Tag == Tags.TriggerTask;

        public bool IsDisabledBoundTask => this.Tag == Tags.DisabledBoundTask;

        [Serializable]
        internal sealed class _Nothing : OnPushReceivedAction
        {
            public override int Tag => Tags.Nothing;
        }

        [Serializable]
        public sealed class TriggerTask : OnPushReceivedAction
        {
            internal readonly BoundTask _boundTask;

            internal TriggerTask(BoundTask boundTask)
            {
                this._boundTask = boundTask;
            }

            public BoundTask boundTask => this._boundTask;

            public override int Tag => Tags.TriggerTask;
        }

        [Serializable]
        public sealed class DisabledBoundTask : OnPushReceivedAction
        {
            internal readonly BoundTask _boundTask;

            internal DisabledBoundTask(BoundTask boundTask)
            {
                this._boundTask = boundTask;
            }

            public BoundTask boundTask => this._boundTask;

            public override int Tag => Tags.DisabledBoundTask;
        }
    }

    /// <summary>
    /// A gateway web hook endpoint of a tenant and what a push on it does, as stored in the configurations
    /// store.
    /// </summary>
    [Serializable]
    public sealed class WebHookEndpointBindingEntity
    {
        public WebHookEndpointBindingEntity(DateTime lastUpdated, string tenantId, string endpointId, OnPushReceivedAction onPushReceivedAction)
        {
            this.LastUpdated = lastUpdated;
            this.TenantId = tenantId;
            this.EndpointId = endpointId;
            this.OnPushReceivedAction = onPushReceivedAction;
        }

        /// <summary>A binding as it is being set now (the store gives it its time when it writes it).</summary>
        public WebHookEndpointBindingEntity(string tenantId, string endpointId, OnPushReceivedAction onPushReceivedAction)
            : this(DateTime.UtcNow, tenantId, endpointId, onPushReceivedAction)
        {
        }

        public DateTime LastUpdated { get; }

        public string TenantId { get; }

        public string EndpointId { get; }

        public OnPushReceivedAction OnPushReceivedAction { get; }
    }

    /// <summary>
    /// Binds a gateway web hook endpoint to a task (fields endpointId, the endpoint id, and onPushReceivedAction, the action).
    /// </summary>
    [Serializable]
    public sealed class AddOrUpdateWebHookBindingRequest
    {
        internal readonly string endpointId;
        internal readonly OnPushReceivedAction onPushReceivedAction;

        public AddOrUpdateWebHookBindingRequest(string endpointId, OnPushReceivedAction onPushReceivedAction)
        {
            this.endpointId = endpointId;
            this.onPushReceivedAction = onPushReceivedAction;
        }

        public string EndpointId => this.endpointId;

        public OnPushReceivedAction OnPushReceivedAction => this.onPushReceivedAction;
    }
}
