using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// The result manager holds the result of a finished computation (under its result obtaining token); the
    /// computation that waited for it in FinishedResultPending takes its final state from it.
    /// </summary>
    public class ResultUploadedInResultManagerEvent : ComputationSessionMessage
    {
        public ResultUploadedInResultManagerEvent(string spaceName, string computationId,
            WorkflowExecutionResult workflowExecutionResult)
            : base(spaceName, computationId)
        {
            WorkflowExecutionResult = workflowExecutionResult;
        }

        public WorkflowExecutionResult WorkflowExecutionResult { get; }
    }
}
