/*
 * Immutable record of a finished workflow run: the token for obtaining its result, the journal
 * entry, the finish time, the space name and the computation result. No constructor argument is
 * checked for null.
 */
namespace Morph.Server.BusinessLogic.Model
{
	using System;
    using System.Diagnostics.CodeAnalysis;
    using Morph.Server.FSLogic.Exceptions;
    using Morph.CSContracts.Util;

    public sealed class WorkflowExecutionResult
    {
        public WorkflowExecutionResult(string resultObtainingToken, long eventId, DateTime finishedTime, string spaceName, FSLogic.Models.ComputationResult runResult)
        {
            ResultObtainingToken = resultObtainingToken;
            // The eventId argument is stored as JournalEntryId.
            JournalEntryId = eventId;
            FinishedTime = finishedTime;
            SpaceName = spaceName;
            ComputationResult = runResult;
        }

        public long JournalEntryId { get; }

        public string ResultObtainingToken { get; }

        public DateTime FinishedTime { get; }

        public string SpaceName { get; }

        public Morph.Server.FSLogic.Models.ComputationResult ComputationResult { get; }
    }
}
