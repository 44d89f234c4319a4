/*
 * Accepts a request to start a computation and decides how it begins. It looks up the
 * computation's space and announces the computation straight away. If the upload orchestrator says
 * an upload flow is needed, it starts that flow and stops. Otherwise it may finalise an empty
 * upload and queues a StartRunSessionMessageRequest with reason NormalStart in the computations
 * mailbox. Any failure after the null check becomes a failed computation result rather than an
 * exception.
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
    public class StartComputationMessageRequestHandler : ComputationMailboxMessageHandler<StartComputationMessageRequest>
    {
        private readonly IComputingAgentResolvingService _agentResolvingService;
        private readonly IEventBusPipe<StartComputationMessageRequestHandler> _eventBusPipe;
        private readonly IUploadOrchestrator _uploadOrchestrator;
        private readonly ISpacesManager _spacesManager;
        private readonly IComputationsMailboxService _computationsMailboxService;
        private readonly IComputationsMemoryBarrier _computationsMemoryBarrier;

        public StartComputationMessageRequestHandler(IComputingAgentResolvingService agentResolvingService,
            IEventBusPipe<StartComputationMessageRequestHandler> eventBusPipe,
            IUploadOrchestrator uploadOrchestrator,
            ISpacesManager spacesManager,
            IComputationsMailboxService computationsMailboxService,
            IComputationsMemoryBarrier computationsMemoryBarrier)
        {
            _agentResolvingService = agentResolvingService;
            _eventBusPipe = eventBusPipe;
            _uploadOrchestrator = uploadOrchestrator;
            _spacesManager = spacesManager;
            _computationsMailboxService = computationsMailboxService;
            _computationsMemoryBarrier = computationsMemoryBarrier;
        }

        protected override async Task HandleTypedAsync(StartComputationMessageRequest request)
        {
            // The null check sits outside the try because the catch block reads
            // request.Computation.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            
            try
            {
                var computation = request.Computation;

                var space = _spacesManager.GetSpace(computation.SpaceName);
                // A missing space is thrown into the catch below and ends as a failed computation.
                if (space == null)
                {
                    throw new Exception($"Space '{computation.SpaceName}' not found");
                }

                //Appear as early as possible...
                await computation.SignalNotification.NotifyAppearing(space, computation).ConfigureAwait(false);

                // When the upload flow runs, this handler queues no run session itself.
                if (await _uploadOrchestrator.ShouldInvokeUploadFlow(computation))
                {
                    //Run upload computation.
                    //We rely that upload flow will update avatar of computation with new runSessionStrategy.
                    await _uploadOrchestrator.StartUploadFlow(computation).ConfigureAwait(false);
                    return;
                }

                // Runs only when no upload flow is needed, before the run session is requested.
                await _uploadOrchestrator.MaybeFinalizeEmptyUpload(computation).ConfigureAwait(false);

                // The actual start happens later, when StartRunSessionMessageRequestHandler takes
                // this message from the same mailbox.
                await _computationsMailboxService.EnqueueAsync(new StartRunSessionMessageRequest(computation,
                    StartRunSessionMessageRequest.ReasonType.NormalStart));
            }
            catch (Exception e)
            {
                // The exception is not rethrown. It is wrapped as a single MorphError in a failure
                // result and passed, with the event bus pipe and mailbox service, to
                // HandleFinishedComputation, which decides what happens next.
                ComputationRetryDecisionMakerHelper.HandleFinishedComputation(
                    request.Computation,
                    ComputationResult.NewFailure(new[] {new MorphError(new CSContracts.Errors.Error(e))}),
                    _eventBusPipe,
                    _computationsMailboxService);
            }
        }
    }
}
