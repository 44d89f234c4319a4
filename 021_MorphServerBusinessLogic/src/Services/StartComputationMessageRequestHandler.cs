/*
 * Starts the run session for a computation taken from the mailbox. It looks up the computation's
 * space. Unless the user has already asked to cancel, it resolves a computing agent for that
 * space, runs the computation's start strategy on it and records the Starting state with the
 * returned session token and agent. Any failure along the way becomes a failed result handed to
 * the retry decision helper instead of escaping the handler.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public class StartComputationMessageRequestHandler : ComputationMailboxMessageHandler<StartComputationMessageRequest>
    {
        private readonly IComputingAgentResolvingService _agentResolvingService;
        private readonly IEventBusPipe<StartComputationMessageRequestHandler> _eventBusPipe;
        private readonly INotificationsService _notificationsService;
        private readonly ISpacesManager _spacesManager;
        private readonly IComputationsMailboxService _computationsMailboxService;

        public StartComputationMessageRequestHandler(IComputingAgentResolvingService agentResolvingService,
            IEventBusPipe<StartComputationMessageRequestHandler> eventBusPipe, INotificationsService notificationsService,
            ISpacesManager spacesManager, IComputationsMailboxService computationsMailboxService)
        {
            _agentResolvingService = agentResolvingService;
            _eventBusPipe = eventBusPipe;
            _notificationsService = notificationsService;
            _spacesManager = spacesManager;
            _computationsMailboxService = computationsMailboxService;
        }

        protected override async Task HandleTypedAsync(StartComputationMessageRequest request)
        {
            // A null request is rejected outside the try, so it reaches the caller instead of
            // being turned into a failed computation, and the catch never reads Computation from a
            // null request.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            try
            {
                var computation = request.Computation;
                var space = _spacesManager.GetSpace(computation.SpaceName);
                if (space == null)
                    throw new Exception($"Space '{computation.SpaceName}' not found");
                // Once cancellation has been requested, nothing is started and no state is set;
                // the computation keeps its current state.
                if (computation.UserRequestCancellationOn.IsNone())
                {
                    var computingAgent = _agentResolvingService.ResolveAgent(space);
                    var sessionStartResponse =
                        await computation.RunSessionStartStrategy.ExecuteAsync(computingAgent, computation);
                    computation.SetStartingState(sessionStartResponse.RunSessionToken, computingAgent);
                }
            }
            catch (Exception e)
            {
                // The exception becomes the single error of a Failure result, so start errors take
                // the same retry path as failed runs.
                ComputationRetryDecisionMakerHelper.HandleFinishedComputation(request.Computation, ComputationResult.NewFailure(new[] { new MorphError(new Error(e, null)) }), _eventBusPipe, _notificationsService,
                    _computationsMailboxService);
            }
        }
    }
}
