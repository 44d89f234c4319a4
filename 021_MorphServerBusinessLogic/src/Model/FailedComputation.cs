using System;

using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// Failed computation job
    /// </summary>
    public sealed class FailedComputation
    {
        /// <summary>
        /// Computation Id
        /// </summary>
        public string ComputationId { get; }

        /// <summary>
        /// Computation start
        /// </summary>
        public DateTime StartTime { get; }

        /// <summary>
        /// Computation finish
        /// </summary>
        public DateTime FinishedTime { get; }

        /// <summary>
        /// Project details
        /// </summary>
        public ProjectDetails ProjectDetails { get; }

        /// <summary>
        /// Space name
        /// </summary>
        public string SpaceName { get; }

        /// <summary>
        /// Source of run session
        /// </summary>
        public RunSessionSourceType EventSource { get; }

        /// <summary>
        /// Initiator of computation, in any.
        /// </summary>
        public InitiatorContext InitiatorContext { get; }

        /// <summary>
        /// Computation result (Success, Error, Canceled, Timeout)
        /// </summary>
        public ComputationResult ComputationResult { get; }

        /// <summary>
        /// Journal entry Id
        /// </summary>
        public long JournalEntryId { get; }

        /// <summary>
        /// Task Id
        /// </summary>
        public Guid TaskId { get; }

        /// <summary>
        /// Initializes failed computation
        /// </summary>
        public FailedComputation(
            long journalEntryId,
            string computationId,
            DateTime startTime,
            DateTime finishTime,
            ProjectDetails projectDetails,
            string spaceName,
            RunSessionSourceType runSessionSource,
            InitiatorContext initiatorContext,
            ComputationResult runResult)
        {
            this.JournalEntryId = journalEntryId;
            this.ComputationId = computationId;
            this.StartTime = startTime;
            this.FinishedTime = finishTime;
            // ProjectDetails is the only argument checked for null. SpaceName, InitiatorContext
            // and ComputationResult may be null.
            this.ProjectDetails = projectDetails ?? throw new ArgumentNullException(nameof(projectDetails));
            this.SpaceName = spaceName;
            this.EventSource = runSessionSource;
            this.InitiatorContext = initiatorContext;
            this.ComputationResult = runResult;

            // Only RegularTask sources are accepted. Any other RunSessionSourceType throws after
            // all the other properties have been assigned, so no instance is produced.
            if (runSessionSource is RunSessionSourceType.RegularTask rt)
            {
                // TaskId is filled only from the RegularTask id. It cannot stay Guid.Empty,
                // because every other source throws.
                this.TaskId = rt.id;
            }
            else
            {
                throw new NotSupportedException("FinishedComputationSession: only task supported");
            }
        }
    }
}
