/*
 * Runs the task bound to a webhook endpoint for each StartWebhookBoundTaskRequest and repeats the
 * run while the endpoint still has unprocessed messages. Requests reach HandleAsync through the
 * mailbox that the constructor registers this instance with, and EnqueueMessageAsync writes into
 * that same mailbox. Each call resolves the space and task once and then loops: build a validator,
 * start the computation, await its result, and stop on failure, on a reached message quota, or
 * when no messages remain. Per-run statistics are dropped after every pass.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using static Morph.Server.FSLogic.Models.WebHookGateway.OnPushReceivedAction;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using System.Threading;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    public class WebHookTaskTriggerHandler : ICanConsumeAsync<StartWebhookBoundTaskRequest>, IWebHookTaskTriggerHandler
    {
        private readonly IEventBusPipe<WebHookTaskTriggerHandler> _eventBusPipe;
        private readonly IWebHookTaskTriggerMailbox _webHookTaskTriggerMailbox;
        private readonly IComputationsManagementService _computationsManagementService;
        private readonly IWebHookGatewayMessagesService _webHookGatewayMessagesService;
        private readonly IResultValidatorFactory _resultValidatorFactory;
        private readonly IWebHookGatewayMessagesStatsService _webHookGatewayMessagesStatsService;
        private readonly ISpacesService _spacesService;
        private readonly ISpaceTasksService _spaceTasksService;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public WebHookTaskTriggerHandler(
            IEventBusPipe<WebHookTaskTriggerHandler> eventBusPipe,
            IWebHookTaskTriggerMailbox webHookReactiveTaskMailbox,
            IComputationsManagementService computationsManagementService,
            IWebHookGatewayMessagesService webHookGatewayMessagesService,
            IResultValidatorFactory resultValidatorFactory,
            IWebHookGatewayMessagesStatsService webHookGatewayMessagesStatsService,
            ISpacesService spacesService,
            ISpaceTasksService spaceTasksService,
            IInitiatorContextFactory initiatorContextFactory)
        {
            _eventBusPipe = eventBusPipe;
            _webHookTaskTriggerMailbox = webHookReactiveTaskMailbox;
            _computationsManagementService = computationsManagementService;
            _webHookGatewayMessagesService = webHookGatewayMessagesService;
            _resultValidatorFactory = resultValidatorFactory;
            _webHookGatewayMessagesStatsService = webHookGatewayMessagesStatsService;
            _spacesService = spacesService;
            _spaceTasksService = spaceTasksService;
            _initiatorContextFactory = initiatorContextFactory;
            // Registering here makes this instance the mailbox's consumer, so queued requests are
            // handed to its HandleAsync and failures to HandleException.
            _webHookTaskTriggerMailbox.SetConsumer(this);
        }

        private void SpaceNotFound(string spaceName, string endpointId)
        {
            _eventBusPipe.LogError($"Failed to trigger endpoint {endpointId} bound task: Space '{spaceName}' not found");
        }

        private void TaskNotFound(string spaceName, Guid taskId, string taskName, string endpointId)
        {
            _eventBusPipe.LogError($"Failed to trigger endpoint {endpointId} bound task :Task '{taskName}' ({ taskId }) not found in space '{spaceName}'");
        }

        /// <summary>
        /// Resolves the space and task once and then runs the task repeatedly. A missing space or
        /// task is logged and ends the call without starting anything.
        /// </summary>
        public async Task HandleAsync(StartWebhookBoundTaskRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Only a TriggerTask action carries the space and task to run, so any other action
            // type throws.
            if (request.EndpointBindingEntity.OnPushReceivedAction is not TriggerTask onPushReceivedActionTriggerTask)
                throw new Exception("OnPushReceivedAction is other that TriggerTask");
       
            var space = _spacesService.TryGetSpace(onPushReceivedActionTriggerTask.boundTask.SpaceName);
            if (space.IsNone())
            {
                SpaceNotFound(onPushReceivedActionTriggerTask.boundTask.SpaceName, request.EndpointBindingEntity.EndpointId);
                return;
            }

            var task = _spaceTasksService.GetSpaceTaskOption(space.Value, onPushReceivedActionTriggerTask.boundTask.TaskId);
            if (task.IsNone())
            {
                TaskNotFound(onPushReceivedActionTriggerTask.boundTask.SpaceName,
                    onPushReceivedActionTriggerTask.boundTask.TaskId,
                    onPushReceivedActionTriggerTask.boundTask.TaskName,
                    request.EndpointBindingEntity.EndpointId);
                return;
            }
            
            while (true)   // repeat while there are pending messages
            {
                // taken for every iteration in case they changed ?
                var validator = await _resultValidatorFactory.CreateValidator(request.EndpointBindingEntity).ConfigureAwait(false);                                                        
                // Starts the task under a system initiator tagged with the endpoint's tenant and
                // id, with no job parameters, no upload context and no causality id.
                Computation compution = await _computationsManagementService
                    .StartTaskAsync(
                        _initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewWebHook(request.EndpointBindingEntity.TenantId, request.EndpointBindingEntity.EndpointId)),
                        space.Value,
                        task.Value,
                        new List<Morph.Scheduler.JobParameter>(),
                        validator,
                        UploadContextId.NotSet,
                        CausalityId.None
                    )
                    .ConfigureAwait(false);

                // Waiting for the result before the next pass means runs for one request never
                // overlap. A new start happens only after the previous run finishes.
                ComputationResult res = await compution.AsAwaitable().ConfigureAwait(false);
                // The finally releases the run's statistics on every exit from this pass: a break,
                // a fall-through to the next pass, or an exception from the stats or
                // pending-message calls.
                try
                {
                    if (!res.IsSuccess)
                        break;  // if the user wrote endpoint.OnPushReceivedAction.TriggerTask(<non-existing-task>) we do not want to loop forever

                    // Without a run session id there are no stats to read, so the quota check is
                    // skipped and only the pending-message check can end the loop.
                    if (compution.RunSessionId.IsSome())
                    {
                        var stats = _webHookGatewayMessagesStatsService.GetStats(compution.RunSessionId.Value);

                        // The loop stops only when the stats exist, include message stats and show
                        // the quota as reached. Any missing piece lets the loop continue to the
                        // pending check.
                        if (stats.IsSome() &&
                            stats.Value.Messages.IsSome() &&
                            stats.Value.Messages.Value.QuotaReached)
                        {
                            _eventBusPipe.LogInfo($"Quota reached for endpoint {request.EndpointBindingEntity.EndpointId}");
                            break;
                        }
                    }

                    // The 30-second token bounds the pending-message query. An exception from it
                    // leaves HandleAsync after the finally has run.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                    var hasPendingMessages = await _webHookGatewayMessagesService.HasPendingMessagesAsync(request.EndpointBindingEntity.EndpointId, cts.Token).ConfigureAwait(false);
                    if (!hasPendingMessages)                                                                                                                                                             
                        break;
                }
                finally
                {
                    compution.RunSessionId
                        .MatchSome(runSessionId =>
                        {
                            _webHookGatewayMessagesStatsService.Forget(runSessionId);
                        });
                }
            }
        }

        /// <summary>
        /// Logs the failure with the endpoint id and completes, so the error is not rethrown from
        /// here.
        /// </summary>
        public Task HandleException(StartWebhookBoundTaskRequest value, Exception ex)
        {
            _eventBusPipe.LogException(ex, $"Failed to trigger endpoint ('{value.EndpointBindingEntity.EndpointId}') task .");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only forwards the request to the mailbox. The task runs later, when the request is taken
        /// from the mailbox.
        /// </summary>
        public async Task EnqueueMessageAsync(StartWebhookBoundTaskRequest request)
        {
            await _webHookTaskTriggerMailbox.EnqueueAsync(request).ConfigureAwait(false);
        }
    }
}
