using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What a trigger's executor in the trigger host reports to the server (an F# union): ready, a run executing,
    /// executed (with its result), cancelling, a failure, a changed configuration, or destroyed.
    /// </summary>
    [Serializable]
    public abstract class HostedExecutorMessage
    {
        public static class Tags
        {
            public const int Ready = 0;
            public const int Executing = 1;
            public const int Executed = 2;
            public const int Cancelling = 3;
            public const int Failure = 4;
            public const int ConfigurationChanged = 5;
            public const int Destroyed = 6;
        }

        private static readonly HostedExecutorMessage _unique_Ready = new Simple(Tags.Ready);

        private static readonly HostedExecutorMessage _unique_Destroyed = new Simple(Tags.Destroyed);

        private HostedExecutorMessage()
        {
        }

        public abstract int Tag { get; }

        public static HostedExecutorMessage Ready => _unique_Ready;
        public static HostedExecutorMessage Destroyed => _unique_Destroyed;
        public static HostedExecutorMessage NewExecuting(TriggerExecutionId executionId) => new Executing(executionId);
        public static HostedExecutorMessage NewExecuted(TriggerExecutionId executionId, TriggerExecutionResult executionResult) => new Executed(executionId, executionResult);
        public static HostedExecutorMessage NewCancelling(TriggerExecutionId executionId) => new Cancelling(executionId);
        public static HostedExecutorMessage NewFailure(string failureMessage) => new Failure(failureMessage);
        public static HostedExecutorMessage NewConfigurationChanged(DocumentVersion documentVersion) => new ConfigurationChanged(documentVersion);

        public bool IsReady => this.Tag == Tags.Ready;
        public bool IsExecuting => this.Tag == Tags.Executing;
        public bool IsExecuted => this.Tag == Tags.Executed;
        public bool IsCancelling => this.Tag == Tags.Cancelling;
        public bool IsFailure => this.Tag == Tags.Failure;
        public bool IsConfigurationChanged => this.Tag == Tags.ConfigurationChanged;
        public bool IsDestroyed => this.Tag == Tags.Destroyed;

        [Serializable]
        private sealed class Simple : HostedExecutorMessage
        {
            private readonly int _tag;
            internal Simple(int tag) { this._tag = tag; }
            public override int Tag => this._tag;
        }

        [Serializable]
        public sealed class Executing : HostedExecutorMessage
        {
            internal readonly TriggerExecutionId _executionId;
            internal Executing(TriggerExecutionId executionId) { this._executionId = executionId; }
            public override int Tag => Tags.Executing;
            public TriggerExecutionId executionId => this._executionId;
        }

        [Serializable]
        public sealed class Executed : HostedExecutorMessage
        {
            internal readonly TriggerExecutionId _executionId;
            internal readonly TriggerExecutionResult _executionResult;
            internal Executed(TriggerExecutionId executionId, TriggerExecutionResult executionResult) { this._executionId = executionId; this._executionResult = executionResult; }
            public override int Tag => Tags.Executed;
            public TriggerExecutionId executionId => this._executionId;
            public TriggerExecutionResult executionResult => this._executionResult;
        }

        [Serializable]
        public sealed class Cancelling : HostedExecutorMessage
        {
            internal readonly TriggerExecutionId _executionId;
            internal Cancelling(TriggerExecutionId executionId) { this._executionId = executionId; }
            public override int Tag => Tags.Cancelling;
            public TriggerExecutionId executionId => this._executionId;
        }

        [Serializable]
        public sealed class Failure : HostedExecutorMessage
        {
            internal readonly string _failureMessage;
            internal Failure(string failureMessage) { this._failureMessage = failureMessage; }
            public override int Tag => Tags.Failure;
            public string failureMessage => this._failureMessage;
        }

        [Serializable]
        public sealed class ConfigurationChanged : HostedExecutorMessage
        {
            internal readonly DocumentVersion _documentVersion;
            internal ConfigurationChanged(DocumentVersion documentVersion) { this._documentVersion = documentVersion; }
            public override int Tag => Tags.ConfigurationChanged;
            public DocumentVersion documentVersion => this._documentVersion;
        }
    }
}
