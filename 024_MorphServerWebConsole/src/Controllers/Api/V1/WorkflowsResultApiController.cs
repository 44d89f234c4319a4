/*
 * Lets a caller read or discard a stored workflow result within a space, identified by a token.
 * Both actions first authorize the TasksList operation on the current space and return a challenge
 * if that fails, so nothing is read or removed for a refused caller. Results are held by
 * IProtoResultManager: Get reads one and leaves it there, while Acknowledge removes it. Both
 * actions accept cross-origin calls under the RunTasks CORS policy and are allowed without a
 * licence.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Computations;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/workflows-result")]
    [TrackRecentSection(TrackedFeature.Tasks)]
    public class WorkflowsResultApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IProtoResultManager _protoResultManager;

        public WorkflowsResultApiController(
            ICurrentContext currentContext,
            IAuthorizationService authorizationService,
            IProtoResultManager protoResultManager
        )
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _protoResultManager = protoResultManager;
        }

        /// <summary>
        /// Get a result without deleting it.
        /// </summary>
        [HttpGet("{resultToken}/details")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> Get(string resultToken, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // The permission needed to read a result is listing tasks on the space taken from the
            // current context.
            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TasksOperations.TasksList,
                    cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Obtaining specified workflow result is forbidden.");
            }

            // A missing token yields 404. A found item is converted with ToDto and left in place,
            // so it can be read again or acknowledged later.
            if (_protoResultManager.TryGet(resultToken, out var item))
            {
                var resultDto = item.ToDto();
                return Ok(resultDto);
            }

            return ErrorResponseBuilder.NotFound("Result not found.");
        }

        /// <summary>
        /// Acknowledge reception of a result and remove it.
        /// </summary>
        [HttpPost("{resultToken}/ack")]
        [AllowNoLicenceAccess]
        [EnableCors("RunTasks")]
        public async Task<IActionResult> Acknowledge(string resultToken, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // The same TasksList check as Get guards removal, so any caller allowed to read
            // results may also discard them.
            var authorizationResult =
                await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    new SpaceResource(space), TasksOperations.TasksList,
                    cancellationToken);

            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Acknowledgement of specified  result is forbidden.");
            }

            // The TryRemove outcome is discarded, so acknowledging an unknown or already-removed
            // token still returns 204, and repeated acknowledgements get the same response.
            _protoResultManager.TryRemove(resultToken, out _);
            return NoContent();
        }
    }
}
