/*
 * Models a computation's lifecycle as nested sealed subclasses of one abstract base. Each subclass
 * fixes whether the computation is shown, whether it counts as running, which agent instance it is
 * tied to, and how long it may linger before cleanup. Each state computes its removal deadline
 * once, when the instance is created, by adding a fixed interval to the current UTC time, so
 * putting a new state object in place restarts that clock. IsAbleToCleanup compares a
 * caller-supplied UTC time against the deadline. Only Starting, Running and Stopping hold an
 * IComputingAgent and report its AgentInstanceId; every other state reports Guid.Empty.
 */
using System;

using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Model;

/// <summary>
/// Represents computation state (running, completed, failed etc.)
/// </summary>
public abstract class ComputationState
{
    /// <summary>
    /// If RemoveAfter less than current date time, then current state should be removed.
    /// </summary>
    abstract internal DateTime RemoveAfter { get; }

    /// <summary>
    /// Computation should currently appear in the UI?
    /// </summary>
    abstract internal bool IsVisible { get; }

    /// <summary>
    /// Computation is running, e.g. at least Starting, currently
    /// </summary>
    abstract internal bool IsRunning { get; }

    /// <summary>
    /// Gets current agent instance id associated with computation, in any.
    /// So far, only running agents are delegated to util instance.
    /// </summary>
    abstract internal Guid AgentInstanceId { get; }

    /// <summary>
    /// Is it safe to remove current computation?
    /// </summary>
    /// <param name="currentDateTimeUtc">current date time in UTC</param>
    public bool IsAbleToCleanup(DateTime currentDateTimeUtc) =>
        currentDateTimeUtc > RemoveAfter;

    /// <summary>
    /// Draft computation
    /// </summary>
    public sealed class Draft : ComputationState
    {
        /// <summary>
        /// Initializer runs once per instance, so the value is fixed at construction like the other
        /// auto-property values here.
        /// </summary>
        internal override bool IsVisible { get; } = true;

        /// <summary>
        /// Has no initializer, so a Draft always reports false, unlike Enqueued, which reports
        /// true.
        /// </summary>
        internal override bool IsRunning { get; }

        internal override Guid AgentInstanceId { get; } = Guid.Empty;

        /// <summary>
        /// Evaluated when the Draft is constructed: a draft created at 12:00 UTC can be cleaned up
        /// only once the supplied time passes 12:30.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
           DateTime.UtcNow.AddMinutes(30);
    }

    /// <summary>
    /// Computation is enqueued to start later
    /// </summary>
    public sealed class Enqueued : ComputationState
    {
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(30);

        public Enqueued()
        {
        }

        internal override bool IsVisible => true;

        /// <summary>
        /// Counts as running although no agent is attached yet, so AgentInstanceId stays
        /// Guid.Empty.
        /// </summary>
        internal override bool IsRunning => true;

        internal override System.Guid AgentInstanceId => Guid.Empty;
    }

    /// <summary>
    /// Agent that will be executing this computation
    /// </summary>
    public sealed class Starting : ComputationState
    {
        internal IComputingAgent ComputingAgent { get; }

        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(30);

        public Starting(IComputingAgent computingAgent)
        {
            // Rejecting null here lets AgentInstanceId read the agent's id later without a check.
            ComputingAgent = computingAgent ?? throw new ArgumentNullException(nameof(computingAgent));
        }

        internal override bool IsVisible => true;

        internal override bool IsRunning => true;

        /// <summary>
        /// Delegates to the agent each time it is read, rather than copying the id at construction.
        /// </summary>
        internal override System.Guid AgentInstanceId => ComputingAgent.AgentInstanceId;
    }

    /// <summary>
    /// Download uploads
    /// </summary>
    public sealed class PullingUploads : ComputationState
    {
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(30);

        public PullingUploads()
        {
        }

        internal override bool IsVisible => true;

        /// <summary>
        /// PullingUploads, Quarantining and TransferringUploads all report not running, unlike
        /// Enqueued and Starting.
        /// </summary>
        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;
    }

    /// <summary>
    /// Analyze uploads via malware scanner
    /// </summary>
    public sealed class Quarantining : ComputationState
    {
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(30);

        public Quarantining()
        {
        }

        internal override bool IsVisible => true;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;
    }

    /// <summary>
    /// Transfer uploads to data space location
    /// </summary>
    public sealed class TransferringUploads : ComputationState
    {
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(30);

        public TransferringUploads()
        {
        }

        internal override bool IsVisible => true;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;
    }

    /// <summary>
    /// Running computation, e.g. workspace is running
    /// </summary>
    public sealed class Running : ComputationState
    {
        internal IComputingAgent ComputingAgent { get; }

        /// <summary>
        /// One-year horizon, counted from construction, effectively keeps a Running computation
        /// from being cleaned up; only a Running state older than 365 days becomes eligible.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddDays(365);

        public Running(IComputingAgent computingAgent)
        {
            // Null rejected so AgentInstanceId can dereference the agent unconditionally.
            ComputingAgent = computingAgent ?? throw new ArgumentNullException(nameof(computingAgent));
        }

        internal override bool IsVisible => true;

        internal override bool IsRunning => true;

        internal override System.Guid AgentInstanceId => ComputingAgent.AgentInstanceId;
    }

    /// <summary>
    /// Failure occured during computation? Retry would happen.
    /// </summary>
    public sealed class RetryPending : ComputationState
    {
        /// <summary>
        /// Retry execution at the given moment
        /// </summary>
        public DateTime RetryAfterUtc { get; }

        /// <summary>
        /// Same one-year horizon as Running, so a pending retry is effectively never cleaned up
        /// while it waits.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddDays(365);

        public RetryPending(DateTime retryAfterUtc)
        {
            // Stored as given with no comparison to the current time; a moment already in the past
            // is accepted.
            RetryAfterUtc = retryAfterUtc;
        }

        internal override bool IsVisible => true;

        /// <summary>
        /// Reported as running even though no agent is attached between attempts.
        /// </summary>
        internal override bool IsRunning => true;

        internal override System.Guid AgentInstanceId => Guid.Empty;
    }

    /// <summary>
    /// Stop in progress, interrupting or cancelling
    /// </summary>
    public sealed class Stopping : ComputationState
    {
        internal IComputingAgent ComputingAgent { get; }

        /// <summary>
        /// Sixty minutes from construction, twice the allowance of the starting and upload states.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(60);

        public Stopping(IComputingAgent computingAgent)
        {
            // Null rejected so AgentInstanceId can dereference the agent unconditionally.
            ComputingAgent = computingAgent ?? throw new ArgumentNullException(nameof(computingAgent));
        }

        internal override bool IsVisible => true;

        internal override bool IsRunning => true;

        internal override System.Guid AgentInstanceId => ComputingAgent.AgentInstanceId;
    }

    /// <summary>
    /// Finished and awaiting result, no more execution or stopping will happen
    /// </summary>
    public sealed class FinishedResultPending : ComputationState
    {
        public FinishedResultPending(DateTime finishTimestamp)
        {
            FinishTimestamp = finishTimestamp;
        }

        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(60);

        internal override bool IsVisible => true;

        /// <summary>
        /// Still counts as running although execution is over, because the result has not arrived
        /// yet.
        /// </summary>
        internal override bool IsRunning => true;

        internal override System.Guid AgentInstanceId => Guid.Empty;

        public DateTime FinishTimestamp { get; }
    }

    /// <summary>
    /// Non-terminal state, but almost
    /// </summary>
    public sealed class TaskFinished : ComputationState
    {
        public TaskFinished(
            WorkflowExecutionResult workflowExecutionResult,
            DateTime finishTimestamp)
        {
            WorkflowExecutionResult = workflowExecutionResult;
            FinishTimestamp = finishTimestamp;
        }

        /// <summary>
        /// Short five-minute lifetime: a state created at 12:00 UTC is removable once the supplied
        /// time passes 12:05.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(5);

        /// <summary>
        /// TaskFinished and Canceled are the only states hidden from the UI.
        /// </summary>
        internal override bool IsVisible => false;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;

        public WorkflowExecutionResult WorkflowExecutionResult { get; }

        public DateTime FinishTimestamp { get; }
    }

    /// <summary>
    /// Canceled computation
    /// </summary>
    public sealed class Canceled : ComputationState
    {
        public Canceled(long journalEntryId, DateTime finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            FinishTimestamp = finishTimestamp;
        }

        /// <summary>
        /// One-minute lifetime: created at 12:00 UTC, IsAbleToCleanup returns false at 12:01:00
        /// exactly and true just after, because the comparison is strictly greater.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddMinutes(1);

        internal override bool IsVisible => false;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;

        public long JournalEntryId { get; }

        public DateTime FinishTimestamp { get; }
    }

    /// <summary>
    /// Computation judged as failure
    /// </summary>
    public sealed class Failure : ComputationState
    {
        public Failure(
            long journalEntryId,
            MorphError[] errors,
            DateTime finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            // The array reference is stored as passed, so later changes to the caller's array are
            // visible through Errors.
            Errors = errors;
            FinishTimestamp = finishTimestamp;
        }

        /// <summary>
        /// Failure, Success and TimedOut stay for 24 hours after the state is created.
        /// </summary>
        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddHours(24);

        internal override bool IsVisible => true;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;

        public long JournalEntryId { get; }

        public MorphError[] Errors { get; }

        public DateTime FinishTimestamp { get; }
    }

    /// <summary>
    /// Computation judged as success
    /// </summary>
    public sealed class Success : ComputationState
    {
        public Success(
            long journalEntryId,
            ComputationResultSuccessPayload payload,
            DateTime finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            Payload = payload;
            FinishTimestamp = finishTimestamp;
        }

        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddHours(24);

        internal override bool IsVisible => true;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;

        public long JournalEntryId { get; }

        public ComputationResultSuccessPayload Payload { get; }

        public DateTime FinishTimestamp { get; }
    }

    /// <summary>
    /// Session timed out? 
    /// </summary>
    public sealed class TimedOut : ComputationState
    {
        public TimedOut(
            long journalEntryId,
            DateTime finishTimestamp)
        {
            JournalEntryId = journalEntryId;
            FinishTimestamp = finishTimestamp;
        }

        internal override DateTime RemoveAfter { get; } =
            DateTime.UtcNow.AddHours(24);

        internal override bool IsVisible => true;

        internal override bool IsRunning => false;

        internal override System.Guid AgentInstanceId => Guid.Empty;

        public long JournalEntryId { get; }

        public DateTime FinishTimestamp { get; }
    }
}
