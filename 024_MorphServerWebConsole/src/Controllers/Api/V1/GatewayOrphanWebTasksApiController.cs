/*
 * Provides list and delete endpoints for the orphan web tasks of the current space. Listing checks
 * the ListAll operation on the space as a web resource, resolves the space's Web Automation
 * feature, and maps each orphan task to an endpoint DTO inside an OrphanWebTasksList. Deletion
 * checks a management operation on an orphan task resource and does not remove anything itself.
 * Instead it wraps the space name and task id in a request, awaits it on the event bus pipe, and
 * answers 204 once that completes.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.OrphanWebTasks;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Web Automation access point for orphan web tasks
    /// </summary>
    /// <remarks>
    /// The term "orphan" stems from the concept that no visible UI points to these tasks - they are "orphan" web automations.
    /// Furthermore, they are a external facing part of the Web Automation APIs, as they can be used to trigger builds from a browser.
    /// </remarks>
    [TrackRecentSection(TrackedFeature.WebAutomation)]
    [Route("api/v1/space/{spaceid}/web-automation/orphan-web-tasks")]
    public class GatewayOrphanWebTasksApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
        /// <summary>
        /// The pipe is typed by this controller and is used only to send delete requests and await
        /// their completion.
        /// </summary>
        private readonly IEventBusPipe<GatewayOrphanWebTasksApiController> _eventBusPipe;

        public GatewayOrphanWebTasksApiController(ICurrentContext currentContext, 
            IAuthorizationService authorizationService, 
            IWebAutomationFeatureResolver webAutomationFeatureResolver,
            IEventBusPipe<GatewayOrphanWebTasksApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _webAutomationFeatureResolver = webAutomationFeatureResolver;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Lists all orphan web jobs
        /// </summary>
        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> ListAll(CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new WebSpaceResource(space),
                operations: OrphanWebTaskOperations.ListAll,
                token: CancellationToken.None);
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // Resolve returns the space's Web Automation feature, and its WebTasks member supplies
            // the orphan tasks. ToArray evaluates the mapping fully before the list object is
            // returned.
            var webAutomationResolver = _webAutomationFeatureResolver.Resolve(space);
            var list = new OrphanWebTasksList
            {
                Values = (await webAutomationResolver.WebTasks.GetAllOrphanWebTasksAsync(cancellationToken))
                    .Select(OrphanWebTaskEndpointDtoMapper.ToDto)
                    .ToArray()
            };
            return Ok(list);
        }
        
        /// <summary>
        /// Deletes an orphan web task
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete([MinLength(1)] string id, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Unlike listing, deletion authorizes against an OrphanWebTaskResource with a
            // management operation, so the rights to list and to delete are checked separately. As
            // in listing, the check ignores the request's cancellation token.
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new OrphanWebTaskResource(space),
                operations: OrphanWebTaskManagementOperations.RemoveOrphanWebTask,
                token: CancellationToken.None);
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext);
            }

            // The task is identified by the space name and the route id exactly as received, which
            // MinLength(1) requires to be non-empty. The initiator context and cancellation token
            // travel with it in the request.
            var endpoint = new DeleteOrphanWebTaskEndpoint(space.Name, id);
            var request = new DeleteOrphanWebTaskEndpointRequest(_currentContext.InitiatorContext, endpoint, cancellationToken);
            try
            {
                // NoContent is returned only after AwaitEvent completes. Any exception it raises
                // is rethrown unchanged, so a failed delete never produces a 204.
                await _eventBusPipe.AwaitEvent(request);
                return NoContent();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
