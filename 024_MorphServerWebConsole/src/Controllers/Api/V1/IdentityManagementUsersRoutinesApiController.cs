/*
 * Applies one account state to many user accounts at once, for admin callers. The action converts
 * the request's id strings and state DTO into a batch command. It wraps that command with the
 * caller's initiator context and the request's cancellation token in an awaitable event, awaits it
 * on the event bus and answers 204 with no body.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.IdentityManagement.UsersRoutines;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// User account routines i.e. suspend, activate, ban, password reset, etc.
    /// </summary>
    [Route("api/v1/identity-management/users-routines")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    public class IdentityManagementUsersRoutinesApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IEventBusPipe<IdentityManagementUsersRoutinesApiController> _eventBusPipe;

        public IdentityManagementUsersRoutinesApiController(ICurrentInitiatorContext currentContext, IEventBusPipe<IdentityManagementUsersRoutinesApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _eventBusPipe = eventBusPipe;
        }

        [HttpPost("batch-state-change")]
        public async Task<IActionResult> BatchStateChange([FromBody] UsersBatchStateChangeRequestDto requestDto, CancellationToken cancellationToken)
        {
            // Each id string is converted with UserId.FromString, and ToArray runs every
            // conversion before the command is built.
            var userIds = requestDto.UserIds.Select(UserId.FromString).ToArray();
            var command = new BatchUserAccountStateChangeRequest(DtoBuilders.V1.IdentityManagement.UserAccountStateDtoBuilder.ToModel(requestDto.UserAccountState), userIds);

            var @event = new BatchUserAccountStateChangeAwaitableRequest(_currentContext.InitiatorContext, command, cancellationToken);
            // Awaiting the event delays the 204 until the bus has finished with the request, and
            // an exception from that handling propagates instead.
            await _eventBusPipe.AwaitEvent(@event);

            return this.NoContent();
        }
    }
}
