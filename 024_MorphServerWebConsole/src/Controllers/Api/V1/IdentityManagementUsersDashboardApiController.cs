/*
 * Returns one page of the admin users dashboard, filtered by an optional search term and ordered
 * by a chosen column and direction. Query-string values are mapped from DTO enums into model
 * ordering types. They are then combined with offset and limit into an ordered paging object. The
 * users directory service runs the query for the caller's initiator context and returns the
 * matching items plus a flag saying whether more remain. Both are passed into the response DTO.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.IdentityManagement.UsersDashboard;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.UsersDashboard;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using CommonDtoBuilder = Morph.Server.WebConsole.DtoBuilders.V1.SortOrderDtoBuilder;
using SortOrderDto = Morph.Server.Dto.V1.SortOrderDto;
namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// API controller supporting the management for the user identities
/// </summary>
[AuthorizeAccessRoles(Policy = "AdminAccess")]
[Route("api/v1/identity-management/users-dashboard")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class IdentityManagementUsersDashboardApiController : BaseApiController
{
    private readonly IUsersDirectoryService _usersDirectoryService;
    private readonly ICurrentInitiatorContext _initiatorContext;

    public IdentityManagementUsersDashboardApiController(
        IUsersDirectoryService usersDirectoryService,
        ICurrentInitiatorContext initiatorContext)
    {
        _usersDirectoryService = usersDirectoryService;
        _initiatorContext = initiatorContext;
    }

    /// <summary>
    /// With no query string, the defaults give the first 20 users sorted by user name in ascending
    /// order.
    /// </summary>
    [HttpGet]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> DashboardUsersList(
        CancellationToken cancellationToken,
        [FromQuery(Name = "q")] string? queryTerm = null,
        [FromQuery(Name = "order")] SortOrderDto sortOrderDto = SortOrderDto.Ascending,
        [FromQuery(Name = "orderBy")] UsersDashboardOrderByDto sortOrderByDto = UsersDashboardOrderByDto.UserName,
        [FromQuery(Name = "offset")][Range(0, int.MaxValue)] int offset = 0,
        [FromQuery(Name = "limit")][Range(10, int.MaxValue)] int limit = 20)
    {
        var orderBy = UsersDashboardListOrderByDtoBuilder.ToModel(sortOrderByDto);
        var order = CommonDtoBuilder.ToModel(sortOrderDto);
        
        // For example, offset 40 with limit 20 asks for the 20 items that follow the first 40 in
        // the chosen order.
        var orderedPaging = new OrderedSkipTakePaging<FSLogic.Models.UsersRepositoryDbRequests.UsersDashboardListOrderBy>(orderBy, order, offset, limit);
        // A null, empty or whitespace-only term becomes an absent value, so the search is not
        // filtered.
        var queryUsersDash = await _usersDirectoryService.QueryUsersDashboardAsync(_initiatorContext.InitiatorContext, queryTerm.SomeIfNotNullOrWhiteSpace(), orderedPaging, cancellationToken);
        
        // The hasMore flag goes into the response so a client can tell whether a further page
        // exists.
        var data = UsersDashboardListDtoBuilder.ToDto(queryUsersDash.items, queryUsersDash.hasMore);
        return Ok(data);
    }
}
