/*
 * Turns finished-computation events into workflow execution results, which can then be read or
 * taken out by result-obtaining token.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IProtoResultManager
    {
        bool TryGet(string resultObtainingToken, out WorkflowExecutionResult executionResult);

        bool TryRemove(string resultObtainingToken, out WorkflowExecutionResult executionResult);

        WorkflowExecutionResult Process(ComputationFinishedEvent computationFinishedEvent);
    }
}
