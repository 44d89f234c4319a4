using System;
using System.Runtime.ExceptionServices;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// How a journal database took the last batch of events (an F# union): everything stored, retry later (when,
    /// the how many-th retry, and the error), or fall back to the internal journal (the reason).
    /// </summary>
    [Serializable]
    public abstract class DatabaseBackedResult
    {
        public static class Tags
        {
            public const int EverythingOk = 0;
            public const int RetryMode = 1;
            public const int Fallback = 2;
        }

        private static readonly DatabaseBackedResult _unique_EverythingOk = new _EverythingOk();

        private DatabaseBackedResult()
        {
        }

        public abstract int Tag { get; }

        public static DatabaseBackedResult EverythingOk => _unique_EverythingOk;

        public static DatabaseBackedResult NewRetryMode(DateTime nextRetryUtc, int retryCount, ExceptionDispatchInfo error) =>
            new RetryMode(nextRetryUtc, retryCount, error);

        public static DatabaseBackedResult NewFallback(ExceptionDispatchInfo reason) => new Fallback(reason);

        public bool IsEverythingOk => this.Tag == Tags.EverythingOk;
        public bool IsRetryMode => this.Tag == Tags.RetryMode;
        public bool IsFallback => this.Tag == Tags.Fallback;

        [Serializable]
        public sealed class _EverythingOk : DatabaseBackedResult
        {
            public override int Tag => Tags.EverythingOk;
        }

        [Serializable]
        public sealed class RetryMode : DatabaseBackedResult
        {
            internal readonly DateTime _nextRetryUtc;
            internal readonly int _retryCount;
            internal readonly ExceptionDispatchInfo _error;
            internal RetryMode(DateTime nextRetryUtc, int retryCount, ExceptionDispatchInfo error) { this._nextRetryUtc = nextRetryUtc; this._retryCount = retryCount; this._error = error; }
            public override int Tag => Tags.RetryMode;
            public DateTime nextRetryUtc => this._nextRetryUtc;
            public int retryCount => this._retryCount;
            public ExceptionDispatchInfo error => this._error;
        }

        [Serializable]
        public sealed class Fallback : DatabaseBackedResult
        {
            internal readonly ExceptionDispatchInfo _reason;
            internal Fallback(ExceptionDispatchInfo reason) { this._reason = reason; }
            public override int Tag => Tags.Fallback;
            public ExceptionDispatchInfo reason => this._reason;
        }
    }
}
