/*
 * Endpoints under the "AdminAccess" policy for managing login sessions. They list active sessions,
 * optionally for one space, close a single session by id, and close every session that came from
 * one identity provider. Both close actions require an initiator context through
 * RequireInitiatorContextAttribute. They pass it to IUserSessionService with a close reason built
 * from the acting user's id, and they answer 204 with no body.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Enums;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Journal;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Morph.FSContracts;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin;

[Route("api/v1/admin/usersessions")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class UserLoginSessionsAdminApiController : BaseApiController
{
    private readonly IJournalUserActionsDashboardService _journalUserActionsDashboardService;
    private readonly IUserSessionService _userSessionService;

    public UserLoginSessionsAdminApiController(IJournalUserActionsDashboardService journalUserActionsDashboardService, IUserSessionService userSessionService)
    {
        _journalUserActionsDashboardService = journalUserActionsDashboardService;
        _userSessionService = userSessionService;
    }

    [HttpGet]
    [AllowNoLicenceAccess]
    public IActionResult GetActiveSessions([FromQuery] string? spaceName)
    {
        // The raw spaceName is wrapped by OptionExt.SomeIfNotNullOrWhiteSpace before it reaches
        // the dashboard service. Each session becomes a DTO, and the whole list is materialised
        // into an array.
        var filteredSessions = _journalUserActionsDashboardService.GetActiveUserSessions(OptionExt.SomeIfNotNullOrWhiteSpace(spaceName))
            .Select(UserSessionInfoDtoBuilder.ToDto)
            .ToArray();
        var result = new UserSessionsListResponseDto
        {
            Values = filteredSessions
        };
        return Ok(result);
    }

    [HttpDelete("{sessionId}")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public IActionResult CloseSession(string sessionId, [FromServices] ICurrentInitiatorContext currentContext)
    {
        var userSessionId = UserSessionId.FromString(sessionId);
        // The same initiator context both authorises the close and supplies the admin user id
        // recorded in the close reason.
        _userSessionService.CloseBySessionId(
            currentContext.InitiatorContext,
            userSessionId,
            UserSessionCloseReason.NewByAdmin(
                currentContext.InitiatorContext.UserIdentity.UserId
            )
        );
        return NoContent();
    }

    [HttpPost("bulk-close/idp/{idPId:idp}")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public IActionResult BulkCloseSessionsByIdPId(
        [FromRoute(Name = "idPId")] string idPIdRaw,
        [FromServices] ICurrentInitiatorContext currentContext)
    {
        // The route segment is already restricted by the idp constraint. This parses it into an
        // IdPId before closing every session for that provider.
        var idPId = IdPId.FromString(idPIdRaw);
        _userSessionService.CloseByIdPId(
            currentContext.InitiatorContext,
            idPId,
            UserSessionCloseReason.NewByAdmin(
                currentContext.InitiatorContext.UserIdentity.UserId
            )
        );
        return NoContent();
    }
}
