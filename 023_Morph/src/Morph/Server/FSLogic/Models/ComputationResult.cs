using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// How a computation ended: Success of its payload | Failure of its errors | Canceled | TimedOut
    /// (an F# union; the case fields keep their F# names, payload and errors).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ComputationResult
    {
        public static class Tags
        {
            public const int Success = 0;
            public const int Failure = 1;
            public const int Canceled = 2;
            public const int TimedOut = 3;
        }

        private static readonly ComputationResult _unique_Canceled = new _Canceled();
        private static readonly ComputationResult _unique_TimedOut = new _TimedOut();

        private ComputationResult()
        {
        }

        public abstract int Tag { get; }

        public static ComputationResult NewSuccess(ComputationResultSuccessPayload payload) => new Success(payload);

        /// <summary>
        /// The callers pass the errors as an array or one by one.
        /// </summary>
        public static ComputationResult NewFailure(params MorphError[] errors) => new Failure(errors);

        public static ComputationResult Canceled => _unique_Canceled;
        public static ComputationResult TimedOut => _unique_TimedOut;

        public bool IsSuccess => this.Tag == Tags.Success;
        public bool IsFailure => this.Tag == Tags.Failure;
        public bool IsCanceled => this.Tag == Tags.Canceled;
        public bool IsTimedOut => this.Tag == Tags.TimedOut;

        [Serializable]
        public sealed class Success : ComputationResult
        {
            internal Success(ComputationResultSuccessPayload payload)
            {
                this.payload = payload;
            }

            public override int Tag => Tags.Success;
            public ComputationResultSuccessPayload payload { get; }
        }

        [Serializable]
        public sealed class Failure : ComputationResult
        {
            internal Failure(MorphError[] errors)
            {
                this.errors = errors;
            }

            public override int Tag => Tags.Failure;
            public MorphError[] errors { get; }
        }

        [Serializable]
        internal sealed class _Canceled : ComputationResult
        {
            public override int Tag => Tags.Canceled;
        }

        [Serializable]
        internal sealed class _TimedOut : ComputationResult
        {
            public override int Tag => Tags.TimedOut;
        }

        public override string ToString() => this.Tag switch
        {
            Tags.Success => "Success",
            Tags.Failure => "Failure",
            Tags.Canceled => "Canceled",
            _ => "TimedOut",
        };
    }
}
