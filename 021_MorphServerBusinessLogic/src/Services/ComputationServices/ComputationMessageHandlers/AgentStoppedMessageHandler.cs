/*
 * Fails every active computation whose agent has stopped. The handler walks the active
 * computations in the computations collection and compares each one's computing agent instance id
 * with the id in the event. It checks this only while the computation is Running, Starting or
 * Stopping. Each match is handed to the shared run-session-finished handler as a Finished event
 * with a Failure state built from the event's exception. Matches are awaited one after another, so
 * sessions are finished in sequence.
 */
using System.Linq;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using static Morph.Server.BusinessLogic.Model.ComputationState;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    /// <summary>
    /// Takes AgentStoppedEvent from the computation mailbox. Computations in any state other than
    /// the three checked below are left untouched.
    /// </summary>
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


        protected override async Task HandleTypedAsync(AgentStoppedEvent message)
        {
            // Only the values of the active entities are used. A computation whose
            // ComputationState is null matches none of the patterns below and is skipped.
            foreach (var computationSession in _computationsCollection.AllActiveEntities().Select(x => x.Value))
            {
                // Process agent stop based on computation state
                if (computationSession.ComputationState is Running running &&
                    running.ComputingAgent.AgentInstanceId == message.AgentInstanceId)
                {
                    // The Finished event is stamped with DateTime.UtcNow when this handler runs,
                    // not when the agent stopped. Its failure holds exactly one MorphError, which
                    // wraps message.Exception.
                    await _runSessionFinishedGenericHandler.HandleAsync(computationSession,
                        new RunSessionEvent.Finished(DateTime.UtcNow,
                            computationSession.ComputationId,
                            new RunSessionStateModel.Failure(new[] {
                                new MorphError(new CSContracts.Errors.Error(message.Exception))
                            })));
                }

                // These are separate ifs rather than else-if, so ComputationState is read again
                // after any earlier awaited handler call for the same computation.
                if (computationSession.ComputationState is Starting starting &&
                    starting.ComputingAgent.AgentInstanceId == message.AgentInstanceId)
                {
                    await _runSessionFinishedGenericHandler.HandleAsync(computationSession,
                        new RunSessionEvent.Finished(DateTime.UtcNow,
                            computationSession.ComputationId,
                            new RunSessionStateModel.Failure(new[] {
                                new MorphError(new CSContracts.Errors.Error(message.Exception))
                            })));
                }

                // A computation that was already stopping when its agent went away is still
                // reported as a failure, not as a normal stop.
                if (computationSession.ComputationState is Stopping stopping &&
                    stopping.ComputingAgent.AgentInstanceId == message.AgentInstanceId)
                {
                    await _runSessionFinishedGenericHandler.HandleAsync(computationSession,
                        new RunSessionEvent.Finished(DateTime.UtcNow,
                            computationSession.ComputationId,
                            new RunSessionStateModel.Failure(new[] {
                                new MorphError(new CSContracts.Errors.Error(message.Exception))
                            })));
                }
            }
        }
    }
}
