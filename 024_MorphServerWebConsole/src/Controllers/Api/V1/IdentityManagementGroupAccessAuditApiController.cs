/*
 * Serves an admin-only GET endpoint that reports the aggregated role assignments of one user
 * group. The class-level AdminAccess policy and the RequireInitiatorContextAttribute service
 * filter apply before the action runs. The action parses the route id and first confirms that the
 * group exists, answering not-found if it does not. Only then does it load the aggregated
 * assignments, which a mapper turns into the audit DTO.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System.Threading;
    using System.Threading.Tasks;
    using FSLogic.Interfaces;
    using FSLogic.Models;
    using Dto.V1.IdentityManagement.GroupAccessAudit;
    using Helper;
    using DtoBuilders.V1.IdentityManagement.GroupAccessAudit;
    using Filters;
    using FSContracts;
    using Microsoft.AspNetCore.Mvc;
    using Services;

    /// <summary>
    /// IdentityManagementGroupAccessAuditApiController
    /// </summary>
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [Route("api/v1/identity-management/groups/{groupId}/access-audit")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementGroupAccessAuditApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IUserGroupsQueryService _userGroupsQueryService;
        private readonly IEventBusPipe<IdentityManagementGroupAccessAuditApiController> _eventBusPipe;

        /// <summary>
        /// IdentityManagementGroupAccessAuditApiController
        /// </summary>
        public IdentityManagementGroupAccessAuditApiController(
            ICurrentInitiatorContext currentContext,
            IUserGroupsQueryService userGroupsQueryService,
            IEventBusPipe<IdentityManagementGroupAccessAuditApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _userGroupsQueryService = userGroupsQueryService;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Analyze
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Analyze(
            [FromRoute(Name = "groupId")] string groupIdRaw,
            [FromServices] IAggregatedAssignedRolesQueryService aggregatedAssignedRolesQueryService,
            CancellationToken cancellationToken)
        {
            // The raw route value is converted with UserGroupId.FromString. How malformed input is
            // handled is up to that method.
            var groupId = UserGroupId.FromString(groupIdRaw);

            var groupOrNone = await _userGroupsQueryService.TryFindUserGroupAsync(groupId);
            // The existence check comes first, so an unknown id gives a 404 that names the raw id
            // rather than an empty audit.
            if (groupOrNone.IsNone())
            {
                return ErrorResponseBuilder.NotFound($"Group with id {groupIdRaw} not found");
            }

            // The aggregated-roles service is injected into this action through FromServices
            // rather than through the constructor.
            var aggregatedAssigned = await aggregatedAssignedRolesQueryService.GetAllForUserGroupAsync(groupId);

            UserGroupAccessAuditResultDto dto = UserGroupSpaceExplicitAccessDtoMapper.ToDto(aggregatedAssigned);
            return Ok(dto);
        }
    }
}
