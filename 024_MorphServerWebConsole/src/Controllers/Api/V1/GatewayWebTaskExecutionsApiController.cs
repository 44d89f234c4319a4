/*
 * Exposes per-space HTTP endpoints to list, cancel and remove web task execution records. Each
 * action takes the space from the current request context and authorizes the initiator against a
 * WebSpaceResource for that space. A denied check returns a challenge before any data is read.
 * Execution records come from the space's WebTaskExecutions store, obtained through the feature
 * resolver. Cancelling also uses the computations collection and the management service to stop
 * the computation that a running execution points to.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The spaceid route segment is not bound by any action; every action reads the space from
    /// _currentContext instead.
    /// </summary>
    [Route("api/v1/space/{spaceid}/web-automation/web-task-executions")]
    [TrackRecentSection(TrackedFeature.WebTaskGateway)]
    public class GatewayWebTaskExecutionsApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IComputationsCollection _computationsCollection;
        private readonly IComputationsManagementService _computationsManagementService;
        private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
        private readonly IEventBusPipe<GatewayWebTasksApiController> _eventBusPipe;

        public GatewayWebTaskExecutionsApiController(ICurrentContext currentContext, IAuthorizationService authorizationService, IComputationsCollection computationsCollection, IComputationsManagementService computationsManagementService, IWebAutomationFeatureResolver webAutomationFeatureResolver, IEventBusPipe<GatewayWebTasksApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _computationsCollection = computationsCollection;
            _computationsManagementService = computationsManagementService;
            _webAutomationFeatureResolver = webAutomationFeatureResolver;
            _eventBusPipe = eventBusPipe;
        }
        
        [HttpGet("list")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> List(CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Authorization is given CancellationToken.None, so an aborted request stops only the
            // later store call, not this check.
            var authResponse = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebTaskOperations.ListAll,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                // A denied check ends the action here, before the store is resolved or read.
                return Challenge(_currentContext);
            }

            var webTaskExecutions = await _webAutomationFeatureResolver.Resolve(space).WebTaskExecutions.GetAllAsync(cancellationToken)
                .ConfigureAwait(false);
            
            // Select followed by ToArray materializes the mapping, so an empty store yields an
            // empty Values array rather than null.
            var dto = new WebTaskExecutionsListDto
            {
                Values = webTaskExecutions.Select(WebTaskExecutionDtoMapper.ToDto).ToArray()
            };

            return Ok(dto);
        }

        [HttpPost("item/{executionId}/cancel")]
        public async Task<IActionResult> Cancel(string executionId, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Cancelling requires the WebTaskGatewayWithSession operation, while listing and
            // deleting check ListAll.
            var authResponse = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new WebSpaceResource(space), WebTaskOperations.WebTaskGatewayWithSession,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }
            
            // An unknown execution id yields an empty option and falls straight through to the 204
            // response.
            var optionalExecution = await _webAutomationFeatureResolver.Resolve(space)
                .WebTaskExecutions
                .TryGetAsync(WebTaskExecutionId.FromString(executionId), cancellationToken);
            if (optionalExecution.IsSome())
            {
                // Only executions in the Running state are acted on; executions in any other state
                // are left as they are.
                var isRunning = optionalExecution.Value.State is WebTaskExecutionState.Running;
                if (isRunning)
                {
                    // The pattern check above guarantees the cast succeeds; the null-forgiving
                    // operator only silences the nullable warning.
                    var runningState = (optionalExecution.Value.State as WebTaskExecutionState.Running)!;
                    // Cancellation is requested only while the computation id is still found in
                    // the computations collection; otherwise nothing is done.
                    if (_computationsCollection.TryGet(runningState.Item.computationId, out var computation))
                    {
                        // No cancellation token is passed here, so this call is not tied to the
                        // request being aborted.
                        await _computationsManagementService.CancelOrDismissComputationAsync(_currentContext.InitiatorContext, _currentContext.Space, runningState.Item.computationId);
                    }
                }
            }

            // After authorization the caller always gets 204, whether the execution was missing,
            // not running, without a live computation, or actually cancelled.
            return NoContent();
        }
        
        [HttpDelete("item/{executionId}")]
        public async Task<IActionResult> Delete(string executionId, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResponse = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebSpaceResource(space),
                WebTaskOperations.ListAll,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The removal call's outcome is not inspected, so any execution id that completes
            // without an exception produces 204.
            await _webAutomationFeatureResolver.Resolve(space).WebTaskExecutions.RemoveCompletedAsync(WebTaskExecutionId.FromString(executionId),
                cancellationToken);
            return NoContent();
        }
    }
}
