using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What one run of a trigger's executor found (an F# union): no changes, changes (with the raw notification messages
    /// message, if any), or a failure.
    /// </summary>
    [Serializable]
    public abstract class TriggerExecutionResult
    {
        public static class Tags
        {
            public const int NoChangesDetected = 0;
            public const int ChangesDetected = 1;
            public const int ExecutionFailed = 2;
        }

        private static readonly TriggerExecutionResult _unique_NoChangesDetected = new _NoChangesDetected();

        private TriggerExecutionResult()
        {
        }

        public abstract int Tag { get; }

        public static TriggerExecutionResult NoChangesDetected => _unique_NoChangesDetected;

        public static TriggerExecutionResult NewChangesDetected(FSharpOption<string[]> notificationMessageRaw) => new ChangesDetected(notificationMessageRaw);

        public static TriggerExecutionResult NewExecutionFailed(Exception ex) => new ExecutionFailed(ex);

        public bool IsNoChangesDetected => this.Tag == Tags.NoChangesDetected;
        public bool IsChangesDetected => this.Tag == Tags.ChangesDetected;
        public bool IsExecutionFailed => this.Tag == Tags.ExecutionFailed;

        [Serializable]
        public sealed class _NoChangesDetected : TriggerExecutionResult
        {
            public override int Tag => Tags.NoChangesDetected;
        }

        [Serializable]
        public sealed class ChangesDetected : TriggerExecutionResult
        {
            internal readonly FSharpOption<string[]> _notificationMessageRaw;
            internal ChangesDetected(FSharpOption<string[]> notificationMessageRaw) { this._notificationMessageRaw = notificationMessageRaw; }
            public override int Tag => Tags.ChangesDetected;
            public FSharpOption<string[]> notificationMessageRaw => this._notificationMessageRaw;
        }

        [Serializable]
        public sealed class ExecutionFailed : TriggerExecutionResult
        {
            internal readonly Exception _ex;
            internal ExecutionFailed(Exception ex) { this._ex = ex; }
            public override int Tag => Tags.ExecutionFailed;
            public Exception ex => this._ex;
        }
    }
}
