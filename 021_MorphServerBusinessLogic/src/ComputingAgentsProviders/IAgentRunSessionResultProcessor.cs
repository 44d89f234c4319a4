/*
 * Continuation invoked on run session completion, given the run session state and its context.
 */
using System.Threading.Tasks;
using Morph.Engine.RunSession;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IAgentRunSessionResultProcessor
{
    Task RunSessionCompletionContinuationFunction(RunSessionState runSessionState, RunSessionContext runSessionContext);
}
