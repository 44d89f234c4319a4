using System;
using Microsoft.FSharp.Core;
using Morph.Engine.RunSession;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Parameters assigned to a web task run that is starting.
    /// </summary>
    [Serializable]
    public sealed class WebTaskExecutionStarting
    {
        public WebTaskExecutionStarting(AssignedParameter[] assignedParameters)
        {
            this.assignedParameters = assignedParameters;
        }

        public AssignedParameter[] assignedParameters { get; }
    }

    /// <summary>
    /// A web task run whose computation is enqueued.
    /// </summary>
    [Serializable]
    public sealed class WebTaskExecutionRunning
    {
        public WebTaskExecutionRunning(AssignedParameter[] assignedParameters, string computationId)
        {
            this.assignedParameters = assignedParameters;
            this.computationId = computationId;
        }

        public AssignedParameter[] assignedParameters { get; }

        public string computationId { get; }
    }

    /// <summary>
    /// A web task run whose computation is being cancelled.
    /// </summary>
    [Serializable]
    public sealed class WebTaskExecutionCancelling
    {
        public WebTaskExecutionCancelling(AssignedParameter[] assignedParameters, string computationId)
        {
            this.assignedParameters = assignedParameters;
            this.computationId = computationId;
        }

        public AssignedParameter[] assignedParameters { get; }

        public string computationId { get; }
    }

    [Serializable]
    public sealed class WebTaskExecutionStateSuccess
    {
        public WebTaskExecutionStateSuccess(DateTime finishTimestamp, long journalEntryId)
        {
            this.finishTimestamp = finishTimestamp;
            this.journalEntryId = journalEntryId;
        }

        public DateTime finishTimestamp { get; }

        public long journalEntryId { get; }
    }

    /// <summary>
    /// A failed run; the journal entry is absent when the run failed before the engine wrote one.
    /// </summary>
    [Serializable]
    public sealed class WebTaskExecutionFailed
    {
        public WebTaskExecutionFailed(FSharpOption<long> journalEntryId, MorphError[] errors, DateTime finishTimestamp)
        {
            this.journalEntryId = journalEntryId;
            this.errors = errors;
            this.finishTimestamp = finishTimestamp;
        }

        public FSharpOption<long> journalEntryId { get; }

        public MorphError[] errors { get; }

        public DateTime finishTimestamp { get; }
    }

    /// <summary>
    /// A run refused because the parameters the user gave were not valid.
    /// </summary>
    [Serializable]
    public sealed class WebTaskValidationFailed
    {
        public WebTaskValidationFailed(long journalEntryId, MorphParameterError[] errors, DateTime finishTimestamp)
        {
            this.journalEntryId = journalEntryId;
            this.errors = errors;
            this.finishTimestamp = finishTimestamp;
        }

        public long journalEntryId { get; }

        public MorphParameterError[] errors { get; }

        public DateTime finishTimestamp { get; }
    }

    [Serializable]
    public sealed class WebTaskValidationCancelled
    {
        public WebTaskValidationCancelled(long journalEntryId, DateTime finishTimestamp)
        {
            this.journalEntryId = journalEntryId;
            this.finishTimestamp = finishTimestamp;
        }

        public long journalEntryId { get; }

        public DateTime finishTimestamp { get; }
    }

    /// <summary>
    /// The state of a web task execution on this server.
    /// </summary>
    [Serializable]
    public abstract class WebTaskExecutionState
    {
        public static class Tags
        {
            public const int Draft = 0;
            public const int Pending = 1;
            public const int Preparing = 2;
            public const int Starting = 3;
            public const int Running = 4;
            public const int Stopping = 5;
            public const int Success = 6;
            public const int Cancelling = 7;
            public const int Canceled = 8;
            public const int Failed = 9;
            public const int ValidationFailed = 10;
            public const int GatewayFinalFailed = 11;
        }

        private WebTaskExecutionState()
        {
        }

        public abstract int Tag { get; }

        public static WebTaskExecutionState Draft { get; } = new _Draft();
        public static WebTaskExecutionState Pending { get; } = new _Pending();
        public static WebTaskExecutionState NewStarting(WebTaskExecutionStarting item) => new Starting(item);
        public static WebTaskExecutionState NewRunning(WebTaskExecutionRunning item) => new Running(item);
        public static WebTaskExecutionState NewSuccess(WebTaskExecutionStateSuccess item) => new Success(item);
        public static WebTaskExecutionState NewCancelling(WebTaskExecutionCancelling item) => new Cancelling(item);
        public static WebTaskExecutionState NewCanceled(WebTaskValidationCancelled item) => new Canceled(item);
        public static WebTaskExecutionState NewFailed(WebTaskExecutionFailed item) => new Failed(item);
        public static WebTaskExecutionState NewValidationFailed(WebTaskValidationFailed item) => new ValidationFailed(item);
        public static WebTaskExecutionState NewGatewayFinalFailed(string item) => new GatewayFinalFailed(item);

        public bool IsDraft => this.Tag == Tags.Draft;
        public bool IsPending => this.Tag == Tags.Pending;
        public bool IsPreparing => this.Tag == Tags.Preparing;
        public bool IsStarting => this.Tag == Tags.Starting;
        public bool IsRunning => this.Tag == Tags.Running;
        public bool IsStopping => this.Tag == Tags.Stopping;
        public bool IsSuccess => this.Tag == Tags.Success;
        public bool IsCancelling => this.Tag == Tags.Cancelling;
        public bool IsCanceled => this.Tag == Tags.Canceled;
        public bool IsFailed => this.Tag == Tags.Failed;
        public bool IsValidationFailed => this.Tag == Tags.ValidationFailed;
        public bool IsGatewayFinalFailed => this.Tag == Tags.GatewayFinalFailed;

        [Serializable]
        internal sealed class _Draft : WebTaskExecutionState { public override int Tag => Tags.Draft; }

        [Serializable]
        internal sealed class _Pending : WebTaskExecutionState { public override int Tag => Tags.Pending; }

        /// <summary>
        /// Preparing and Stopping are matched by type only; no caller builds them.
        /// </summary>
        [Serializable]
        public sealed class Preparing : WebTaskExecutionState
        {
            internal Preparing() { }
            public override int Tag => Tags.Preparing;
        }

        [Serializable]
        public sealed class Stopping : WebTaskExecutionState
        {
            internal Stopping() { }
            public override int Tag => Tags.Stopping;
        }

        [Serializable]
        public sealed class Starting : WebTaskExecutionState
        {
            internal Starting(WebTaskExecutionStarting item) { this.Item = item; }
            public override int Tag => Tags.Starting;
            public WebTaskExecutionStarting Item { get; }
        }

        [Serializable]
        public sealed class Running : WebTaskExecutionState
        {
            internal Running(WebTaskExecutionRunning item) { this.Item = item; }
            public override int Tag => Tags.Running;
            public WebTaskExecutionRunning Item { get; }
        }

        [Serializable]
        public sealed class Success : WebTaskExecutionState
        {
            internal Success(WebTaskExecutionStateSuccess item) { this.Item = item; }
            public override int Tag => Tags.Success;
            public WebTaskExecutionStateSuccess Item { get; }
        }

        [Serializable]
        public sealed class Cancelling : WebTaskExecutionState
        {
            internal Cancelling(WebTaskExecutionCancelling item) { this.Item = item; }
            public override int Tag => Tags.Cancelling;
            public WebTaskExecutionCancelling Item { get; }
        }

        [Serializable]
        public sealed class Canceled : WebTaskExecutionState
        {
            internal Canceled(WebTaskValidationCancelled item) { this.Item = item; }
            public override int Tag => Tags.Canceled;
            public WebTaskValidationCancelled Item { get; }
        }

        [Serializable]
        public sealed class Failed : WebTaskExecutionState
        {
            internal Failed(WebTaskExecutionFailed item) { this.Item = item; }
            public override int Tag => Tags.Failed;
            public WebTaskExecutionFailed Item { get; }
        }

        [Serializable]
        public sealed class ValidationFailed : WebTaskExecutionState
        {
            internal ValidationFailed(WebTaskValidationFailed item) { this.Item = item; }
            public override int Tag => Tags.ValidationFailed;
            public WebTaskValidationFailed Item { get; }
        }

        [Serializable]
        public sealed class GatewayFinalFailed : WebTaskExecutionState
        {
            internal GatewayFinalFailed(string item) { this.Item = item; }
            public override int Tag => Tags.GatewayFinalFailed;
            public string Item { get; }
        }
    }
}
