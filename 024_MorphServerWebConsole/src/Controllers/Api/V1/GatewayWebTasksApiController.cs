/*
 * Provides per-space HTTP endpoints to list, read, create, sync, patch and delete web tasks. Every
 * action first authorizes the initiator and returns a challenge on denial. Listing and creation
 * check against a WebSpaceResource, while the per-task actions check a WebTaskResource. Reads
 * query the space's WebTasks store directly through the feature resolver. Writes build a request
 * object that carries the initiator context and the cancellation token, then await the resulting
 * event through the event bus pipe, whose Data holds the outcome. Results are shaped by
 * WebTaskDtoMapper, using the data segments that the caller selects with the include query
 * parameter.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.WebAutomation.WebTasks;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Exceptions;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;


namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Actions do not bind spaceid; the space always comes from _currentContext.Space.
    /// </summary>
    [Route("api/v1/space/{spaceid}/web-automation/web-tasks")]
    [TrackRecentSection(TrackedFeature.WebTaskGateway)]
    public class GatewayWebTasksApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
        /// <summary>
        /// The pipe is used by all four mutating actions. AwaitEvent completes with the event
        /// produced for the request, and an exception it throws escapes unless an action catches
        /// it.
        /// </summary>
        private readonly IEventBusPipe<GatewayWebTasksApiController> _eventBusPipe;

        public GatewayWebTasksApiController(ICurrentContext currentContext, IAuthorizationService authorizationService, IWebAutomationFeatureResolver webAutomationFeatureResolver, IEventBusPipe<GatewayWebTasksApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _webAutomationFeatureResolver = webAutomationFeatureResolver;
            _eventBusPipe = eventBusPipe;
        }
        
        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> ListAll([FromQuery(Name = "include")] WebTaskDataSegment include, CancellationToken cancellationToken)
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

            var webTasks = await _webAutomationFeatureResolver.Resolve(space)
                .WebTasks.GetAllAsync(cancellationToken: cancellationToken);
            
            var dto = new WebTasksListDto
            {
                Values = webTasks.Select(x => WebTaskDtoMapper.ToDto(x, include)).ToArray()
            };

            return Ok(dto);
        }
        
        [HttpGet("{id}")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> Get(string id, [FromQuery(Name = "include")] WebTaskDataSegment include, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // The id is parsed before authorization. The WebTaskResource is built from the space
            // alone, so the check does not depend on which task id was requested.
            var webTaskId = WebTaskId.FromString(id);
            var authResponse = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new WebTaskResource(space),
                WebTaskManagementOperations.Retrieve,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }

            var webTask = await _webAutomationFeatureResolver.Resolve(space)
                .WebTasks.TryGetByIdAsync(webTaskId, cancellationToken);
            
            // A missing task yields a not-found error whose message echoes the id in its string
            // form.
            if (webTask.IsNone())
            {
                return ErrorResponseBuilder.NotFound($"WebTask with id {webTaskId.AsString()} not found");
            }

            return Ok(WebTaskDtoMapper.ToDto(webTask.Value, include));
        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] WebTaskCreateRequestDto requestDto, [FromQuery(Name = "include")] WebTaskDataSegment include, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResponse = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new WebSpaceResource(space), WebTaskOperations.CreateWebTask,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }
            
            // The body is converted into creation parameters bound to this space, and those are
            // wrapped in a request that also carries the initiator and the token.
            var customWebTaskParams = WebTaskUpdateDtoMapper.ToCreateWebTask(space, requestDto);
            var awaitableRequest = new CreateWebTaskAwaitableRequest(_currentContext.InitiatorContext, customWebTaskParams, cancellationToken);

            try
            {
                // The event's Data is the created web task, which is mapped with the caller's
                // include selection.
                var webTask = await _eventBusPipe.AwaitEvent(awaitableRequest);
                var webTaskDto = WebTaskDtoMapper.ToDto(webTask.Data, include);
                return Ok(webTaskDto);
            }
            catch (WebTaskWithTheSameNameAlreadyExistsException e)
            {
                // A duplicate name becomes a validation error on the Name field, using the
                // exception's message.
                return ErrorResponseBuilder.MalformedValue("Name", e.Message);
            }
            catch (Exception)
            {
                // Every other exception is rethrown unchanged and leaves the action.
                throw;
            }
        }
        
        [HttpPost("{id}/sync")]
        public async Task<IActionResult> Sync(string id, [FromQuery(Name = "include")] WebTaskDataSegment include, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var webTaskId = WebTaskId.FromString(id);
            var authResponse = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new WebTaskResource(space), WebTaskManagementOperations.Sync,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }
            
            // The command names the space by space.Name rather than by the space object.
            var syncWebTask = new Morph.Server.FSLogic.Models.WebTasks.SyncWebTask(space.Name, webTaskId);
            var awaitableRequest = new Morph.Server.FSLogic.Models.WebTasks.SyncWebTaskAwaitableRequest(_currentContext.InitiatorContext,
                syncWebTask, cancellationToken);

            try
            {
                // On success the event carries the synced web task in Data.
                var webTask = await _eventBusPipe.AwaitEvent(awaitableRequest);
                var webTaskDto = WebTaskDtoMapper.ToDto(webTask.Data, include);
                return Ok(webTaskDto);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        [HttpPatch("{id}")]
        public async Task<IActionResult> Patch(string id, [FromBody] JsonPatchDocument<WebTaskUpdateRequestDto> patchDocument, [FromQuery(Name = "include")] WebTaskDataSegment include, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authResponse = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new WebTaskResource(space), WebTaskManagementOperations.Update,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }
            
            var webTaskId = WebTaskId.FromString(id);
            // The patch is not applied here. It is deferred into this lambda, which receives a web
            // task entity and returns either update data or the validation state as an error.
            var customWebTaskParams = new Morph.Server.FSLogic.Models.WebTasks.PatchWebTask(space.Name, webTaskId,
                webTaskEntity =>
                {
                    // The entity is converted to the update DTO first, so JSON Patch operations
                    // act on the task's values as passed in. ApplyTo with ModelState records bad
                    // paths or operations as model errors instead of throwing.
                    var dto = WebTaskUpdateDtoMapper.ToUpdateDto(webTaskEntity);
                    patchDocument.ApplyTo(dto, ModelState);
                    // TryValidateModel adds annotation failures on the patched DTO to the same
                    // ModelState. Its return value is unused because IsValid is checked next and
                    // covers both patch errors and validation errors.
                    TryValidateModel(dto);

                    if (!ModelState.IsValid)
                    {
                        // The ModelStateDictionary itself is returned as the error value, and the
                        // cast further down relies on this.
                        return FSharpResult<WebTaskUpdateData, object>.NewError(ModelState);
                    }
                    
                    var updateData = WebTaskUpdateDtoMapper.ToContentData(dto);
                    return FSharpResult<WebTaskUpdateData, object>.NewOk(updateData);
                });
            
            var awaitableRequest = new Morph.Server.FSLogic.Models.WebTasks.PatchWebTaskAwaitableRequest(_currentContext.InitiatorContext, customWebTaskParams, cancellationToken);

            try
            {
                var webTask = await _eventBusPipe.AwaitEvent(awaitableRequest);
                // An error result means the lambda rejected the patch. The error value is the
                // ModelState stored above, so the cast gives back the collected errors.
                if (webTask.Data.IsError)
                {
                    return ErrorResponseBuilder.BadArguments(webTask.Data.ErrorValue as ModelStateDictionary, null);
                }
                
                // ResultValue holds the updated web task, which is mapped with the include
                // selection.
                var webTaskDto = WebTaskDtoMapper.ToDto(webTask.Data.ResultValue, include);
                return Ok(webTaskDto);
            }
            catch (WebTaskWithTheSameNameAlreadyExistsException e)
            {
                // A rename that collides with an existing task name is reported as a malformed
                // Name value, as in Post.
                return ErrorResponseBuilder.MalformedValue("Name", e.Message);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(string id, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var webTaskId = WebTaskId.FromString(id);
            var authResponse = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new WebTaskResource(space), WebTaskManagementOperations.Remove,
                CancellationToken.None);
            
            if (!authResponse.Succeeded)
            {
                return Challenge(_currentContext);
            }
            
            var deleteWebTask = new Morph.Server.FSLogic.Models.WebTasks.DeleteWebTask(space.Name, webTaskId);
            var awaitableRequest = new Morph.Server.FSLogic.Models.WebTasks.DeleteWebTaskAwaitableRequest(_currentContext.InitiatorContext, deleteWebTask, 
                cancellationToken);

            try
            {
                // The returned event is discarded. Success is signalled only by reaching
                // NoContent, and failures propagate out of the action.
                await _eventBusPipe.AwaitEvent(awaitableRequest);
                return NoContent();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
