/*
 * Manages a user's internal password identity through admin-only endpoints that read its details,
 * set a password, and remove it. Reading uses the aggregated lookup and returns not-found both for
 * a missing user and for a user without an internal identity, with different messages. Setting and
 * removing build awaitable requests that carry the caller's initiator context and cancellation
 * token, then await them through the event bus pipe. A password rejected as recently used becomes
 * a validation error on the PasswordHash field.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.Dto.V1.IdentityManagement.InternalIdentity;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.InternalIdentity;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{

    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [Route("api/v1/identity-management/users/{userId}/internal-identity")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementUserIntIdentityApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IEventBusPipe<IdentityManagementUserIntIdentityApiController> _eventBusPipe;
        private readonly IUsersQueryService _usersQueryService;

        public IdentityManagementUserIntIdentityApiController(ICurrentInitiatorContext currentContext,
            IEventBusPipe<IdentityManagementUserIntIdentityApiController> eventBusPipe,
            IUsersQueryService usersQueryService)
        {
            this._currentContext = currentContext;
            this._eventBusPipe = eventBusPipe;
            this._usersQueryService = usersQueryService;
        }

        [HttpGet("")]
        public async Task<IActionResult> GetUserInternalIdPDetails([FromRoute(Name = "userId")] string userIdRaw)
        {
            var userId = UserId.FromString(userIdRaw);
            var aggregates = await this._usersQueryService.TryFindAggregatedUser(userId);
            if (OptionExt.IsNone(aggregates))
                return ErrorResponseBuilder.NotFound($"User with id {userId} not found");

            // The aggregate holds the internal identity as an option. None means the user exists
            // but has no password, so a second, distinct not-found message is returned.
            if (OptionExt.IsNone(aggregates.Value.IntIdentity))
                return ErrorResponseBuilder.NotFound($"User with id {userId} has no password");

            var dto = UserInternalIdentityDtoBuilder.ToDto(aggregates.Value.IntIdentity.Value);
            return Ok(dto);
        }
        
        
        [HttpPost("password")]
        public async Task<IActionResult> SetPassword(
            [FromRoute(Name = "userId")] string userIdRaw,
            [FromBody] UserInternalIdentitySetPasswordRequestDto requestDto,
            CancellationToken cancellationToken
            )
        {
            // The body's PasswordHash value is passed on as the password unchanged, and this
            // controller performs no hashing or checking of it.
            var model = new FSLogic.Models.UsersManagementModels.SetUserIntIdentityRequest(
                userId: UserId.FromString(userIdRaw),
                password: requestDto.PasswordHash
            );
            var requestCommand = new SetUserIntIdentityAwaitableRequest(this._currentContext.InitiatorContext,
                model, cancellationToken);
            try
            {
                var result = await this._eventBusPipe.AwaitEvent(requestCommand);
                var dto = UserInternalIdentityDtoBuilder.ToDto(result.Data);
                return Ok(dto);
            }
            catch (PasswordAlreadyUsedException)
            {
                // Only the reuse exception is caught, and other failures propagate. The field name
                // comes from nameof, so renaming the DTO property changes the reported field.
                return ErrorResponseBuilder.BadArguments(new FieldError(
                    nameof(requestDto.PasswordHash),
                    "This password has been used recently. Please choose a different password.",
                    FieldErrorType.ValidationError
                ));
            }
        }


        [HttpDelete("")]
        public async Task<IActionResult> Delete(
            [FromRoute(Name = "userId")] string userIdRaw,
            CancellationToken cancellationToken
        )
        {
            var model = new FSLogic.Models.UsersManagementModels.RemoveUserIntIdentityRequest(
                userId: UserId.FromString(userIdRaw)
            );
            var requestCommand = new RemoveUserIntIdentityAwaitableRequest(this._currentContext.InitiatorContext,
                model, cancellationToken);
            // The awaited result is discarded, so success always answers 204. Any exception from
            // the pipe propagates, since none is caught here.
            await this._eventBusPipe.AwaitEvent(requestCommand);
            return NoContent();
        }
    }
}
