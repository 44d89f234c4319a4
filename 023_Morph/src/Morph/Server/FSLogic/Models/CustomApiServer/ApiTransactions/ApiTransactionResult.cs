using System;
using System.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions
{
    /// <summary>
    /// How one API server request ended, as recorded in its transaction (the F# union
    /// <c>Success | Cancelled | Suppressed | Failed of string | WorkflowFailed of string[]</c>).
    /// </summary>
    [Serializable]
    public abstract class ApiTransactionResult : IEquatable<ApiTransactionResult>
    {
        public static class Tags
        {
            public const int Success = 0;
            public const int Cancelled = 1;
            public const int Suppressed = 2;
            public const int Failed = 3;
            public const int WorkflowFailed = 4;
        }

        private static readonly ApiTransactionResult _unique_Success = new _Success();
        private static readonly ApiTransactionResult _unique_Cancelled = new _Cancelled();
        private static readonly ApiTransactionResult _unique_Suppressed = new _Suppressed();

        private ApiTransactionResult()
        {
        }

        public abstract int Tag { get; }

        public static ApiTransactionResult Success => _unique_Success;

        public static ApiTransactionResult Cancelled => _unique_Cancelled;

        /// <summary>The request is not counted (an empty reply the client asked for).</summary>
        public static ApiTransactionResult Suppressed => _unique_Suppressed;

        public static ApiTransactionResult NewFailed(string message) => new Failed(message);

        public static ApiTransactionResult NewWorkflowFailed(string[] errors) => new WorkflowFailed(errors);

        public bool IsSuccess => this.Tag == Tags.Success;
        public bool IsCancelled => this.Tag == Tags.Cancelled;
        public bool IsSuppressed => this.Tag == Tags.Suppressed;
        public bool IsFailed => this.Tag == Tags.Failed;
        public bool IsWorkflowFailed => this.Tag == Tags.WorkflowFailed;

        public bool Equals(ApiTransactionResult other)
        {
            if (other is null || other.Tag != this.Tag) return false;
            return this switch
            {
                Failed f => string.Equals(f.message, ((Failed)other).message, StringComparison.Ordinal),
                WorkflowFailed w => (w.errors ?? Array.Empty<string>()).SequenceEqual(((WorkflowFailed)other).errors ?? Array.Empty<string>()),
                _ => true,
            };
        }

        public override bool Equals(object obj) => this.Equals(obj as ApiTransactionResult);

        public override int GetHashCode() => this is Failed f ? HashCode.Combine(this.Tag, f.message) : this.Tag;

        [Serializable]
        public sealed class _Success : ApiTransactionResult
        {
            public override int Tag => Tags.Success;
        }

        [Serializable]
        public sealed class _Cancelled : ApiTransactionResult
        {
            public override int Tag => Tags.Cancelled;
        }

        [Serializable]
        public sealed class _Suppressed : ApiTransactionResult
        {
            public override int Tag => Tags.Suppressed;
        }

        [Serializable]
        public sealed class Failed : ApiTransactionResult
        {
            internal readonly string message;
            internal Failed(string message) { this.message = message; }
            public override int Tag => Tags.Failed;
            public string Item => this.message;
        }

        [Serializable]
        public sealed class WorkflowFailed : ApiTransactionResult
        {
            internal readonly string[] errors;
            internal WorkflowFailed(string[] errors) { this.errors = errors; }
            public override int Tag => Tags.WorkflowFailed;
            public string[] Item => this.errors;
        }
    }
}
