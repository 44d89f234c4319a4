/*
 * Serves an admin-only, licence-exempt GET returning one user's aggregated record. The route id is
 * parsed, and the query service looks up the aggregate; a missing aggregate yields not-found. A
 * found aggregate is mapped to a DTO, with an identity-provider definition resolver injected per
 * action and passed through to the builder.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.UserAggregated;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{

    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [Route("api/v1/identity-management/users/{userId}/aggregated")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementUserAggregatedApiController : BaseApiController
    {
        private readonly IUsersQueryService _usersQueryService;

        public IdentityManagementUserAggregatedApiController(IUsersQueryService usersQueryService)
        {
            this._usersQueryService = usersQueryService;
        }

        [HttpGet("")]
        [AllowNoLicenceAccess()]
        public async Task<IActionResult> Get(
            [FromRoute(Name = "userId")] string userIdRaw,
            [FromServices] IIdPDefinitionResolver idPDefinitionResolver)
        {
            var userId = UserId.FromString(userIdRaw);
            // This fetches the aggregated form of the user rather than the plain account, and the
            // whole aggregate is handed to the DTO builder.
            var aggregates = await this._usersQueryService.TryFindAggregatedUser(userId);
            if (OptionExt.IsNone(aggregates))
                return ErrorResponseBuilder.NotFound("User account not found");
            var dto = UserAggregatedDtoBuilder.ToDto(aggregates.Value, idPDefinitionResolver);
            return Ok(dto);
        }
    }
}
