/*
 * Starts the run session for a computation that has been queued by
 * StartComputationMessageRequestHandler. It finds the space, picks a computing agent for it and
 * refuses to start if that agent is under a memory barrier. Next it runs the computation's
 * run-session start strategy with an upload context built from the computation's upload context
 * id. Only then does it mark the computation as Starting on that agent. Any failure is turned into
 * a failed computation result instead of an exception.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers.RunSessionMessagesHandlers;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ComputationMessageHandlers
{
    public class
        StartRunSessionMessageRequestHandler : ComputationMailboxMessageHandler<StartRunSessionMessageRequest>
    {
        private readonly IComputingAgentResolvingService _agentResolvingService;
        private readonly IEventBusPipe<StartRunSessionMessageRequestHandler> _eventBusPipe;
        private readonly IFileUploadsService _fileUploadsService;
        private readonly ISpacesManager _spacesManager;
        private readonly IComputationsMailboxService _computationsMailboxService;
        private readonly IComputationsMemoryBarrier _computationsMemoryBarrier;

        public StartRunSessionMessageRequestHandler(IComputingAgentResolvingService agentResolvingService,
            IEventBusPipe<StartRunSessionMessageRequestHandler> eventBusPipe,
            ISpacesManager spacesManager,
            IComputationsMailboxService computationsMailboxService,
            IComputationsMemoryBarrier computationsMemoryBarrier,
            IFileUploadsService fileUploadsService)
        {
            _agentResolvingService = agentResolvingService;
            _eventBusPipe = eventBusPipe;
            _spacesManager = spacesManager;
            _computationsMailboxService = computationsMailboxService;
            _computationsMemoryBarrier = computationsMemoryBarrier;
            _fileUploadsService = fileUploadsService;
        }

        protected override async Task HandleTypedAsync(StartRunSessionMessageRequest request)
        {
            // Null requests throw to the caller. Every later failure goes through the catch, which
            // needs request.Computation.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            try
            {
                var computation = request.Computation;

                var space = _spacesManager.GetSpace(computation.SpaceName);
                if (space == null)
                {
                    throw new Exception($"Space '{computation.SpaceName}' not found");
                }

                // The agent is chosen from the space alone. The same agent is checked against the
                // barrier, used by the strategy and recorded in the Starting state.
                var agent = _agentResolvingService.ResolveAgent(space);

                // The check runs before the strategy, so nothing is started on an agent that is
                // over its memory limit. The message becomes the failure text.
                if (_computationsMemoryBarrier.HasBarrierFor(agent))
                {
                    throw new Exception(
                        "Memory limit exceeded. New tasks and computations are forbidden. Try again later.");
                }

                // The upload context is created from computation.UploadContextId. That lets the
                // start strategy see files uploaded for this computation.
                await computation.RunSessionStartStrategy.ExecuteAsync(agent,
                    computation,
                    _fileUploadsService.CreateUploadRunSessionContext(computation.UploadContextId)).ConfigureAwait(false);

                // The Starting state is set only after ExecuteAsync finishes without throwing. If
                // the strategy fails, the computation never enters Starting and is finished as a
                // failure instead.
                computation.SetStartingState(agent);
            }
            catch (Exception e)
            {
                // Same failure handling as when starting the computation: one MorphError, and no
                // rethrow.
                ComputationRetryDecisionMakerHelper.HandleFinishedComputation(request.Computation,
                    ComputationResult.NewFailure(new[] {new MorphError(new CSContracts.Errors.Error(e))}),
                    _eventBusPipe,
                    _computationsMailboxService);
            }
        }
    }
}
