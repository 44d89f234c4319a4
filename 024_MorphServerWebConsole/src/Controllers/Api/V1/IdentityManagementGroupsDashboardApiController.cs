/*
 * Serves an admin-only GET endpoint that lists user groups for a dashboard, with optional search,
 * sorting and offset paging. The action-level AllowNoLicenceAccess attribute lets it run without a
 * licence. The sort DTOs are converted to model values and combined with offset and limit into an
 * OrderedSkipTakePaging. This is passed to the group query service together with the search term.
 * The returned items and hasMore flag are mapped to the dashboard DTO, with the IdP definition
 * resolver passed to the builder.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    using System.Threading;
    using System.Threading.Tasks;
    using Dto.V1;
    using FSLogic.Interfaces;
    using FSLogic.Interfaces.IdP;
    using FSLogic.Models;
    using FSLogic.Models.UsersRepositoryDbRequests;
    using Dto.V1.IdentityManagement.GroupsDashboard;
    using Filters;
    using FSContracts;
    using Microsoft.AspNetCore.Mvc;
    using Services;

    /// <summary>
    /// IdentityManagementGroupsDashboardApiController
    /// </summary>
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [Route("api/v1/identity-management/groups-dashboard")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class IdentityManagementGroupsDashboardApiController : BaseApiController
    {
        /// <summary>
        /// Held but not read by the listing action, which uses only the query service.
        /// </summary>
        private readonly ICurrentInitiatorContext _currentContext;
        private readonly IEventBusPipe<IdentityManagementGroupsDashboardApiController> _eventBusPipe;
        private readonly IUserGroupsQueryService _groupsQueryService;

        /// <summary>
        /// IdentityManagementGroupsDashboardApiController
        /// </summary>
        public IdentityManagementGroupsDashboardApiController(
            ICurrentInitiatorContext currentContext,
            IEventBusPipe<IdentityManagementGroupsDashboardApiController> eventBusPipe,
            IUserGroupsQueryService groupsQueryService)
        {
            _currentContext = currentContext;
            _eventBusPipe = eventBusPipe;
            _groupsQueryService = groupsQueryService;
        }

        /// <summary>
        /// Get user groups
        /// </summary>
        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> ListGroups(
            CancellationToken cancellationToken,
            [FromServices] IIdPDefinitionResolver idPDefinitionResolver,
            [FromQuery(Name = "q")] string? queryTerm = null,
            [FromQuery(Name = "order")] SortOrderDto sortOrderDto = SortOrderDto.Ascending,
            [FromQuery(Name = "orderBy")] UserGroupsDashboardOrderByDto sortOrderByDto = UserGroupsDashboardOrderByDto.DisplayName,
            [FromQuery(Name = "offset"), System.ComponentModel.DataAnnotations.Range(0, int.MaxValue)] int offset = 0,
            [FromQuery(Name = "limit"), System.ComponentModel.DataAnnotations.Range(10, int.MaxValue)] int limit = 20)
        {
            var orderBy = DtoBuilders.V1.IdentityManagement.GroupsDashboard.UserGroupsDashboardOrderByDtoBuilder.ToModel(sortOrderByDto);
            var order = DtoBuilders.V1.SortOrderDtoBuilder.ToModel(sortOrderDto);

            // Sort field, direction, offset and limit travel together as one paging value to the
            // query service.
            var paging = new OrderedSkipTakePaging<UserGroupsDashboardOrderBy>(orderBy, order, offset, limit);

            FSLogic.Models.UsersManagementModels.QueryAggregatedUserGroupsResult queryResult =
                await _groupsQueryService.QueryUsersGroupsAsync(queryTerm.SomeIfNotNullOrWhiteSpace(), paging, cancellationToken);

            // hasMore comes from the query result rather than a total count, so the DTO can signal
            // another page without one.
            var dto = DtoBuilders.V1.IdentityManagement.GroupsDashboard.UserGroupsDashboardDtoBuilder.ToDto(
                queryResult.items, queryResult.hasMore, idPDefinitionResolver);

            return Ok(dto);
        }
    }
}
