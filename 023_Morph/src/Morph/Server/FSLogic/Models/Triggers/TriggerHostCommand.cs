using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What the server tells the trigger host (an F# union): a command for one poller or listener executor (by its
    /// key), a health check, or shutdown.
    /// </summary>
    [Serializable]
    public abstract class TriggerHostCommand
    {
        public static class Tags
        {
            public const int PollerCommand = 0;
            public const int ListenerCommand = 1;
            public const int HealthCheck = 2;
            public const int Shutdown = 3;
        }

        private static readonly TriggerHostCommand _unique_Shutdown = new _Shutdown();

        private TriggerHostCommand()
        {
        }

        public abstract int Tag { get; }

        public static TriggerHostCommand NewPollerCommand(TriggerExecutorInstanceKey executorInstanceId, PollerHostCommand command) =>
            new PollerCommand(executorInstanceId, command);

        public static TriggerHostCommand NewListenerCommand(TriggerExecutorInstanceKey executorInstanceId, ListenerHostCommand command) =>
            new ListenerCommand(executorInstanceId, command);

        public static TriggerHostCommand NewHealthCheck(Guid checkId) => new HealthCheck(checkId);

        public static TriggerHostCommand Shutdown => _unique_Shutdown;

        public bool IsPollerCommand => this.Tag == Tags.PollerCommand;
        public bool IsListenerCommand => this.Tag == Tags.ListenerCommand;
        public bool IsHealthCheck => this.Tag == Tags.HealthCheck;
        public bool IsShutdown => this.Tag == Tags.Shutdown;

        [Serializable]
        public sealed class PollerCommand : TriggerHostCommand
        {
            internal readonly TriggerExecutorInstanceKey _executorInstanceId;
            internal readonly PollerHostCommand _command;
            internal PollerCommand(TriggerExecutorInstanceKey executorInstanceId, PollerHostCommand command) { this._executorInstanceId = executorInstanceId; this._command = command; }
            public override int Tag => Tags.PollerCommand;
            public TriggerExecutorInstanceKey executorInstanceId => this._executorInstanceId;
            public PollerHostCommand command => this._command;
        }

        [Serializable]
        public sealed class ListenerCommand : TriggerHostCommand
        {
            internal readonly TriggerExecutorInstanceKey _executorInstanceId;
            internal readonly ListenerHostCommand _command;
            internal ListenerCommand(TriggerExecutorInstanceKey executorInstanceId, ListenerHostCommand command) { this._executorInstanceId = executorInstanceId; this._command = command; }
            public override int Tag => Tags.ListenerCommand;
            public TriggerExecutorInstanceKey executorInstanceId => this._executorInstanceId;
            public ListenerHostCommand command => this._command;
        }

        [Serializable]
        public sealed class HealthCheck : TriggerHostCommand
        {
            internal readonly Guid _checkId;
            internal HealthCheck(Guid checkId) { this._checkId = checkId; }
            public override int Tag => Tags.HealthCheck;
            public Guid checkId => this._checkId;
        }

        [Serializable]
        public sealed class _Shutdown : TriggerHostCommand
        {
            public override int Tag => Tags.Shutdown;
        }
    }

    /// <summary>
    /// A command for a poller executor (an F# union): register or reconfigure it (its configuration), run one
    /// polling (with the repository token and the run id), cancel the polling, or unregister it.
    /// </summary>
    [Serializable]
    public abstract class PollerHostCommand
    {
        public static class Tags
        {
            public const int RegisterPoller = 0;
            public const int ReconfigurePoller = 1;
            public const int ExecutePolling = 2;
            public const int CancelPolling = 3;
            public const int UnregisterPoller = 4;
        }

        private static readonly PollerHostCommand _unique_CancelPolling = new Simple(Tags.CancelPolling);

        private static readonly PollerHostCommand _unique_UnregisterPoller = new Simple(Tags.UnregisterPoller);

        private PollerHostCommand()
        {
        }

        public abstract int Tag { get; }

        public static PollerHostCommand NewRegisterPoller(PollerConfiguration item) => new RegisterPoller(item);
        public static PollerHostCommand NewReconfigurePoller(PollerConfiguration item) => new ReconfigurePoller(item);
        public static PollerHostCommand NewExecutePolling(RepositoryCachingDetails repositoryToken, TriggerExecutionId executionId) => new ExecutePolling(repositoryToken, executionId);
        public static PollerHostCommand CancelPolling => _unique_CancelPolling;
        public static PollerHostCommand UnregisterPoller => _unique_UnregisterPoller;

        public bool IsRegisterPoller => this.Tag == Tags.RegisterPoller;
        public bool IsReconfigurePoller => this.Tag == Tags.ReconfigurePoller;
        public bool IsExecutePolling => this.Tag == Tags.ExecutePolling;
        public bool IsCancelPolling => this.Tag == Tags.CancelPolling;
        public bool IsUnregisterPoller => this.Tag == Tags.UnregisterPoller;

        [Serializable]
        private sealed class Simple : PollerHostCommand
        {
            private readonly int _tag;
            internal Simple(int tag) { this._tag = tag; }
            public override int Tag => this._tag;
        }

        [Serializable]
        public sealed class RegisterPoller : PollerHostCommand
        {
            internal readonly PollerConfiguration item;
            internal RegisterPoller(PollerConfiguration item) { this.item = item; }
            public override int Tag => Tags.RegisterPoller;
            public PollerConfiguration Item => this.item;
        }

        [Serializable]
        public sealed class ReconfigurePoller : PollerHostCommand
        {
            internal readonly PollerConfiguration item;
            internal ReconfigurePoller(PollerConfiguration item) { this.item = item; }
            public override int Tag => Tags.ReconfigurePoller;
            public PollerConfiguration Item => this.item;
        }

        [Serializable]
        public sealed class ExecutePolling : PollerHostCommand
        {
            internal readonly RepositoryCachingDetails _repositoryToken;
            internal readonly TriggerExecutionId _executionId;
            internal ExecutePolling(RepositoryCachingDetails repositoryToken, TriggerExecutionId executionId) { this._repositoryToken = repositoryToken; this._executionId = executionId; }
            public override int Tag => Tags.ExecutePolling;
            public RepositoryCachingDetails repositoryToken => this._repositoryToken;
            public TriggerExecutionId executionId => this._executionId;
        }
    }

    /// <summary>
    /// A command for a listener executor (an F# union): register it (its configuration, the repository token and
    /// the run id), reconfigure it, or unregister it.
    /// </summary>
    [Serializable]
    public abstract class ListenerHostCommand
    {
        public static class Tags
        {
            public const int RegisterListener = 0;
            public const int ReconfigureListener = 1;
            public const int UnregisterListener = 2;
        }

        private static readonly ListenerHostCommand _unique_UnregisterListener = new _UnregisterListener();

        private ListenerHostCommand()
        {
        }

        public abstract int Tag { get; }

        public static ListenerHostCommand NewRegisterListener(ListenerConfiguration configuration, RepositoryCachingDetails repositoryToken, TriggerExecutionId executionId) =>
            new RegisterListener(configuration, repositoryToken, executionId);

        public static ListenerHostCommand NewReconfigureListener(ListenerConfiguration item) => new ReconfigureListener(item);

        public static ListenerHostCommand UnregisterListener => _unique_UnregisterListener;

        public bool IsRegisterListener => this.Tag == Tags.RegisterListener;
        public bool IsReconfigureListener => this.Tag == Tags.ReconfigureListener;
        public bool IsUnregisterListener => this.Tag == Tags.UnregisterListener;

        [Serializable]
        public sealed class RegisterListener : ListenerHostCommand
        {
            internal readonly ListenerConfiguration _configuration;
            internal readonly RepositoryCachingDetails _repositoryToken;
            internal readonly TriggerExecutionId _executionId;
            internal RegisterListener(ListenerConfiguration configuration, RepositoryCachingDetails repositoryToken, TriggerExecutionId executionId)
            {
                this._configuration = configuration;
                this._repositoryToken = repositoryToken;
                this._executionId = executionId;
            }
            public override int Tag => Tags.RegisterListener;
            public ListenerConfiguration configuration => this._configuration;
            public RepositoryCachingDetails repositoryToken => this._repositoryToken;
            public TriggerExecutionId executionId => this._executionId;
        }

        [Serializable]
        public sealed class ReconfigureListener : ListenerHostCommand
        {
            internal readonly ListenerConfiguration item;
            internal ReconfigureListener(ListenerConfiguration item) { this.item = item; }
            public override int Tag => Tags.ReconfigureListener;
            public ListenerConfiguration Item => this.item;
        }

        [Serializable]
        public sealed class _UnregisterListener : ListenerHostCommand
        {
            public override int Tag => Tags.UnregisterListener;
        }
    }
}
