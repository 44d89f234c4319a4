using System;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
    /// <summary>
    /// A message of a space's trigger coordinator mailbox (an F# union): a message of a hosted executor, a handover
    /// request, a failed worker (its agent instance id), shutdown, or an event of the server space (as the
    /// notification coordinator of the file monitor puts one on its mailbox).
    /// </summary>
    [Serializable]
    public abstract class TaskTriggerCoordinatorMessage
    {
        public static class Tags
        {
            public const int HostedExecutorMessage = 0;
            public const int InitiateHandover = 1;
            public const int WorkerFailed = 2;
            public const int ShutdownCoordinator = 3;
            public const int ServerEvent = 4;
        }

        private static readonly TaskTriggerCoordinatorMessage _unique_ShutdownCoordinator = new _ShutdownCoordinator();

        private TaskTriggerCoordinatorMessage()
        {
        }

        public abstract int Tag { get; }

        public static TaskTriggerCoordinatorMessage NewHostedExecutorMessage(HostedExecutorMessageEnvelope item) => new HostedExecutorMessage(item);
        public static TaskTriggerCoordinatorMessage NewInitiateHandover(InitiateHandoverReason item) => new InitiateHandover(item);
        public static TaskTriggerCoordinatorMessage NewWorkerFailed(Guid workerId) => new WorkerFailed(workerId);
        public static TaskTriggerCoordinatorMessage ShutdownCoordinator => _unique_ShutdownCoordinator;
        public static TaskTriggerCoordinatorMessage NewServerEvent(EventBase item) => new ServerEvent(item);

        public bool IsHostedExecutorMessage => this.Tag == Tags.HostedExecutorMessage;
        public bool IsInitiateHandover => this.Tag == Tags.InitiateHandover;
        public bool IsWorkerFailed => this.Tag == Tags.WorkerFailed;
        public bool IsShutdownCoordinator => this.Tag == Tags.ShutdownCoordinator;
        public bool IsServerEvent => this.Tag == Tags.ServerEvent;

        [Serializable]
        public sealed class HostedExecutorMessage : TaskTriggerCoordinatorMessage
        {
            internal readonly HostedExecutorMessageEnvelope item;
            internal HostedExecutorMessage(HostedExecutorMessageEnvelope item) { this.item = item; }
            public override int Tag => Tags.HostedExecutorMessage;
            public HostedExecutorMessageEnvelope Item => this.item;
        }

        [Serializable]
        public sealed class InitiateHandover : TaskTriggerCoordinatorMessage
        {
            internal readonly InitiateHandoverReason item;
            internal InitiateHandover(InitiateHandoverReason item) { this.item = item; }
            public override int Tag => Tags.InitiateHandover;
            public InitiateHandoverReason Item => this.item;
        }

        [Serializable]
        public sealed class WorkerFailed : TaskTriggerCoordinatorMessage
        {
            internal readonly Guid _workerId;
            internal WorkerFailed(Guid workerId) { this._workerId = workerId; }
            public override int Tag => Tags.WorkerFailed;
            public Guid workerId => this._workerId;
        }

        [Serializable]
        public sealed class _ShutdownCoordinator : TaskTriggerCoordinatorMessage
        {
            public override int Tag => Tags.ShutdownCoordinator;
        }

        [Serializable]
        public sealed class ServerEvent : TaskTriggerCoordinatorMessage
        {
            internal readonly EventBase item;
            internal ServerEvent(EventBase item) { this.item = item; }
            public override int Tag => Tags.ServerEvent;
            public EventBase Item => this.item;
        }
    }
}
