using System;
using Microsoft.FSharp.Collections;

namespace Morph.Server.FSLogic.Helpers
{
    /// <summary>
    /// How an external process ended: Succeed (exit code 0) | Failed of the exit code and the error
    /// lines | TimeoutExceeded of a message and the time allowed | Exception of what kept it from
    /// running. F# union shape as the process runner builds it (Succeed, NewFailed, NewTimeoutExceeded,
    /// NewException).
    /// </summary>
    [Serializable]
    public abstract class ProcessExecutionResult
    {
        public static class Tags
        {
            public const int Succeed = 0;
            public const int Failed = 1;
            public const int TimeoutExceeded = 2;
            public const int Exception = 3;
        }

        private static readonly ProcessExecutionResult _unique_Succeed = new _Succeed();

        private ProcessExecutionResult()
        {
        }

        public abstract int Tag { get; }

        public static ProcessExecutionResult Succeed => _unique_Succeed;
        public static ProcessExecutionResult NewFailed(int exitCode, FSharpList<string> errors) => new Failed(exitCode, errors);
        public static ProcessExecutionResult NewTimeoutExceeded(string message, TimeSpan maxExecution) => new TimeoutExceeded(message, maxExecution);
        public static ProcessExecutionResult NewException(System.Exception exception) => new Exception(exception);

        public bool IsSucceed => this.Tag == Tags.Succeed;
        public bool IsFailed => this.Tag == Tags.Failed;
        public bool IsTimeoutExceeded => this.Tag == Tags.TimeoutExceeded;
        public bool IsException => this.Tag == Tags.Exception;

        [Serializable]
        internal sealed class _Succeed : ProcessExecutionResult
        {
            public override int Tag => Tags.Succeed;
        }

        [Serializable]
        public sealed class Failed : ProcessExecutionResult
        {
            internal Failed(int exitCode, FSharpList<string> errors)
            {
                this.ExitCode = exitCode;
                this.Errors = errors;
            }

            public override int Tag => Tags.Failed;
            public int ExitCode { get; }
            public FSharpList<string> Errors { get; }
        }

        [Serializable]
        public sealed class TimeoutExceeded : ProcessExecutionResult
        {
            internal TimeoutExceeded(string message, TimeSpan maxExecution)
            {
                this.Message = message;
                this.MaxExecution = maxExecution;
            }

            public override int Tag => Tags.TimeoutExceeded;
            public string Message { get; }
            public TimeSpan MaxExecution { get; }
        }

        [Serializable]
        public sealed class Exception : ProcessExecutionResult
        {
            internal Exception(System.Exception item)
            {
                this.Item = item;
            }

            public override int Tag => Tags.Exception;
            public System.Exception Item { get; }
        }
    }
}
