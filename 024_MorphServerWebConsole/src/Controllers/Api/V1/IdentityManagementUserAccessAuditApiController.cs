/*
 * Serves an admin-only GET that reports a user's aggregated role assignments. The raw route id is
 * parsed and checked for existence through the users query service. Only then is the
 * aggregated-roles service queried and its result mapped to a DTO. That service is injected per
 * action rather than through the constructor. An unknown user gets a not-found error before any
 * role lookup, and the endpoint stays reachable without a licence.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.UserAccessAudit;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UserAccessAudit;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [Route("api/v1/identity-management/users/{userId}/access-audit")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementUserAccessAuditApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IEventBusPipe<IdentityManagementUserAccessAuditApiController> _eventBusPipe;
        private readonly IUsersQueryService _usersQueryService;

        public IdentityManagementUserAccessAuditApiController(ICurrentInitiatorContext currentContext,
            IEventBusPipe<IdentityManagementUserAccessAuditApiController> eventBusPipe,
            IUsersQueryService usersQueryService)
        {
            this._currentContext = currentContext;
            this._eventBusPipe = eventBusPipe;
            this._usersQueryService = usersQueryService;
        }

        [HttpGet()]
        [AllowNoLicenceAccess()]
        public async Task<IActionResult> Analyze(
            [FromRoute(Name = "userId")] string userIdRaw, 
            [FromServices] IAggregatedAssignedRolesQueryService aggregatedAssignedRolesQueryService,
            CancellationToken cancellationToken)
        {
            // The route segment is converted once, and the same id is reused for both the
            // existence check and the role query.
            var userId = UserId.FromString(userIdRaw);
            if (OptionExt.IsNone(await this._usersQueryService.TryFindUserAsync(userId)))
                return ErrorResponseBuilder.NotFound($"User with id {userId} not found");

            // This runs only after the existence check, so a missing user never reaches the role
            // aggregation and gets a not-found instead of an empty result.
            var result = await aggregatedAssignedRolesQueryService.GetAllForUserAsync(userId);

            var data = UserSpaceExplicitAccessDtoMapper.ToDto(result);
            return Ok(data);
        }
    }
}
