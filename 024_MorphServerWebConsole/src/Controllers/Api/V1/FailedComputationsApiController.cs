/*
 * Lists and dismisses the failed computations of a space. Both actions require the TasksList
 * permission on the current space and use the RunTasks CORS policy. The list can be narrowed to
 * the caller's own workflows, and dismissal is done by publishing an event.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Morph.Server.FSLogic.Models;


namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/failed-computations")]
    public class FailedComputationsApiController(ICurrentContext currentContext, 
            IAuthorizationService authorizationService,
            IFailedComputationsManager failedComputationsManager,
            IEventBusPipe<FailedComputationsApiController> eventBusPipe)
        : FeatureBaseApiController
    {
        [HttpGet]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> ListFailedComputations(bool hideOthersWorkflows)
        {
            var space = currentContext.Space;
            var authorized = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(space), TasksOperations.TasksList);
            if (!authorized.Succeeded)
                return Challenge(currentContext, "Obtaining specified computation is forbidden.");

            // None means no user filter. When hideOthersWorkflows is true, the caller's user id is
            // converted implicitly to Some, so only that user's failures are returned.
            var userFilter = FSharpOption<FSLogic.Models.UserId>.None;
            if (hideOthersWorkflows)
            {
                userFilter = currentContext.InitiatorContext.UserIdentity.UserId;
            }
            
            // Each failed computation is mapped to a DTO, and the resulting array is wrapped in a
            // list DTO.
            var failedComputations = failedComputationsManager.GetBySpace(currentContext.Space.Name, userFilter);

            var computationsList = new FailedComputationsListDto()
            {
                Values = failedComputations
                    .Select(FailedComputationDtoBuilder.ToDto)
                    .ToArray()
            };
            return Ok(computationsList);
        }

        [HttpDelete("{computationId}"), AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> DismissFailedComputation(string computationId)
        {
            var space = currentContext.Space;
            var authorized = await authorizationService.AuthorizeAsync(currentContext.InitiatorContext,
                new SpaceResource(space), TasksOperations.TasksList);
            if (!authorized.Succeeded)
                return Challenge(currentContext, "Obtaining specified computation is forbidden.");

            // Dismissal is only queued as an event carrying the initiator, the space and the id.
            // The response is 204 No Content straight away, and this action does not check that
            // the id exists.
            eventBusPipe.EnqueueEvent(
                new WorkflowErrorDismissedEvent(currentContext.InitiatorContext, currentContext.Space, computationId));

            return NoContent();
        }
    }
}
