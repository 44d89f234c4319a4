/*
 * Turns an agent-stopped event into a failed finish for each active computation bound to the
 * stopped agent instance. It walks all active computations. For each one whose state is Running,
 * Starting or Stopping on that agent instance, it builds a Finished run-session event. That event
 * carries a Failure made from the event's exception and goes to the shared run-session finished
 * handler. Computations in other states, or on other agents, are left untouched.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.Errors;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public class AgentStoppedMessageHandler : ComputationMailboxMessageHandler<AgentStoppedEvent>
    {
        private readonly IComputationsCollection _computationsCollection;
        private readonly IRunSessionFinishedGenericHandler _runSessionFinishedGenericHandler;

        public AgentStoppedMessageHandler(
            IComputationsCollection computationsCollection,
            IRunSessionFinishedGenericHandler runSessionFinishedGenericHandler)
        {
            _computationsCollection = computationsCollection;
            _runSessionFinishedGenericHandler = runSessionFinishedGenericHandler;
        }

        /// <summary>
        /// Each matching finish is awaited before the loop moves on, so computations are handled
        /// one at a time, in the order the collection yields them.
        /// </summary>
        protected override async Task HandleTypedAsync(AgentStoppedEvent f)
        {
            foreach (var computationSession in _computationsCollection.AllActiveEntities())
            {
                // A Running computation is finished with the token of its current run session, and
                // its finish time is taken as the current UTC time.
                if (computationSession.ComputationState is ComputationState.Running running &&
                    running.ComputingAgent.AgentInstanceId == f.AgentInstanceId)
                {
                    await _runSessionFinishedGenericHandler.HandleAsync(
                        computationSession, new RunSessionEvent.Finished(DateTime.UtcNow, running.RunSessionToken,
                            computationSession.ComputationId,
                            new RunSessionStateModel.Failure(new[] { new MorphError(new Error(f.Exception, null)) })));
                }

                // Starting counts too: its state already names the agent, and its token is the one
                // recorded when the session start returned.
                if (computationSession.ComputationState is ComputationState.Starting starting &&
                    starting.ComputingAgent.AgentInstanceId == f.AgentInstanceId)
                {
                    await _runSessionFinishedGenericHandler.HandleAsync(
                        computationSession, new RunSessionEvent.Finished(DateTime.UtcNow, starting.RunSessionToken,
                            computationSession.ComputationId,
                            new RunSessionStateModel.Failure(new[] { new MorphError(new Error(f.Exception, null)) })));
                }

                // A stop already under way on this agent is closed as a failure, not as canceled,
                // with the same error as the other two cases.
                if (computationSession.ComputationState is ComputationState.Stopping stopping &&
                    stopping.ComputingAgent.AgentInstanceId == f.AgentInstanceId)
                {
                    await _runSessionFinishedGenericHandler.HandleAsync(
                        computationSession, new RunSessionEvent.Finished(DateTime.UtcNow, stopping.RunSessionToken,
                            computationSession.ComputationId,
                            new RunSessionStateModel.Failure(new[] { new MorphError(new Error(f.Exception, null)) })));
                }
            }
        }
    }
}
