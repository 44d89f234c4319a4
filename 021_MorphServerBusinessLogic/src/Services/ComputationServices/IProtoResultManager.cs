using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// Contract of a shared collection of execution results. Used for building peroformant API.
    /// When an execution is finished, the API might get results without performing any new requests to a database.
    /// </summary>
    public interface IProtoResultManager
    {
        /// <summary>
        /// Try to get a result value from the in-memory collection
        /// </summary>
        bool TryGet(string resultObtainingToken, out WorkflowExecutionResult executionResult);
        /// <summary>
        /// Try to get a result value and remove it from the in-memory collection
        /// </summary>
        bool TryRemove(string resultObtainingToken, out WorkflowExecutionResult executionResult);
        /// <summary>
        /// Builds the result for a finished computation so later TryGet or TryRemove calls by its
        /// result obtaining token can answer without a database query.
        /// </summary>
        WorkflowExecutionResult Process(ComputationFinishedEvent computationFinishedEvent);
    }
}
