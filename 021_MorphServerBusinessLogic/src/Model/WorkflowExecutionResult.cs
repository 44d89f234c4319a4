namespace Morph.Server.BusinessLogic.Model
{
	using System;
    using System.Diagnostics.CodeAnalysis;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Result of a finished workflow run, tied to its journal entry and the token used to fetch it.
    /// </summary>
    public sealed class WorkflowExecutionResult
    {
        public WorkflowExecutionResult(string resultObtainingToken, long journalEntryId, DateTime finishedTime, string spaceName, FSLogic.Models.ComputationResult computationResult)
        {
            ResultObtainingToken = resultObtainingToken;
            JournalEntryId = journalEntryId;
            FinishedTime = finishedTime;
            SpaceName = spaceName;
            ComputationResult = computationResult;
        }

        public long JournalEntryId { get; }

        public string ResultObtainingToken { get; }

        public DateTime FinishedTime { get; }

        public string SpaceName { get; }

        public Morph.Server.FSLogic.Models.ComputationResult ComputationResult { get; }
    }
}
