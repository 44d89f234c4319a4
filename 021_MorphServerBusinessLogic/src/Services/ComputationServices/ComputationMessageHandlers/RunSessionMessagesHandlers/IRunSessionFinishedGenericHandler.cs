/*
 * Contract for reacting asynchronously to a run session's Finished event, given the Computation
 * that the event belongs to.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;

public interface IRunSessionFinishedGenericHandler
{
    Task HandleAsync(Computation computation, RunSessionEvent.Finished finished);
}
