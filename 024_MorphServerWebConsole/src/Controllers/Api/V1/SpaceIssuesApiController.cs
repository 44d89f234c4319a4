/*
 * Serves the HTTP API for board issues in the current space: browsing and searching, reading one
 * issue, creating, forwarding, restoring, changing system state, replacing, patching and deleting
 * issues, plus reading and writing the space's issue settings. Every action takes the space from
 * the injected current context, not from the route, and authorizes the initiator against a
 * SpaceResource for one IssuesOperations value. It then calls the issues service and maps the
 * returned entities through IssuesDtoBuilder. A failed check goes through the overridden
 * AuthorizationChallengeResponse, which first tests whether the data catalog is enabled. The
 * class-level attribute names the exception handler, and each action sets its own error preamble.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Services;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using System.ComponentModel.DataAnnotations;
using Morph.Server.FSLogic.Authorization;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.Dto;
using Morph.Server.Dto.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Filters;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.FSContracts;
using System.Data;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The spaceid route segment is bound by no action parameter. Each action reads the space from
    /// _currentContext.Space, so the route value only has to match the template.
    /// </summary>
    [Route("api/v1/space/{spaceid}/issues")]
    [TrackRecentSection(TrackedFeature.Boards)]
    [ApiErrorHandlingConfiguration(ErrorPreamble = "Issues error", ExceptionHandlerType = typeof(ApiExceptionHandlers.ExtendedApiErrorExceptionHandler))]
    public class SpaceIssuesApiController : FeatureBaseApiController
    {
        /// <summary>
        /// Passed as the default forbidden text on every failed authorization. The override below
        /// replaces it with a catalog-only message when the space's data catalog is disabled.
        /// </summary>
        private const string AuthorizationFailedMessage = "Catalog is disabled or permissions are insufficient";

        /// <summary>
        /// All three services are assigned only in the constructor and are read-only afterwards, so
        /// the controller keeps no per-request state in fields.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;
        private readonly ICurrentContext _currentContext;
        private readonly ISpaceIssuesService _issuesService;

        #region ctor

        public SpaceIssuesApiController(IAuthorizationService authorizationService, ICurrentContext currentContext, ISpaceIssuesService issuesService)
        {
            _authorizationService = authorizationService;
            _currentContext = currentContext;
            _issuesService = issuesService;
        }
        #endregion

        #region Browse
        /// <summary>
        /// Returns cursor-based list of boards' issues in the specified available in this space.
        /// </summary>        
        [HttpGet("browse/board/{boardId:guid}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get issue list failed.")]
        public async Task<IActionResult> GetIssueListAsync(CancellationToken token, [Required] Guid boardId, [FromQuery(Name = "cursor")] string cursor = null, [FromQuery(Name = "limit")][Range(1, 1000)] int limit = 50, [FromQuery(Name = "includeActive")] bool includeActive = true, [FromQuery(Name = "includeArchived")] bool includeArchived = false, [FromQuery(Name = "includeSnoozed")] bool includeSnoozed = false)
        {
            // By default only active issues are returned, since includeArchived and includeSnoozed
            // default to false. The authorization call gets CancellationToken.None rather than the
            // request token, so an aborted request does not cancel the check itself.
            var space = _currentContext.Space;
            // Browsing is authorized with the issue list operation, like the other read
            // endpoints.
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesList, CancellationToken.None);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            // A null section id means the board's issues are not filtered by section. The cursor
            // and limit are passed through unchanged, and limit stays within 1 to 1000.
            var issues = await _issuesService.GetIssuesForBoard(_currentContext.InitiatorContext, space, boardId, sectionId: null, includeActive, includeArchived, includeSnoozed, new CursorPaginationParams { Limit = limit, Cursor = cursor }, token);
            // The whole cursor result goes to ToCursorListDto. The offset endpoint below maps only
            // its Issues list.
            return Ok(IssuesDtoBuilder.ToCursorListDto(issues));
        }

        /// <summary>
        /// Returns list of boards' issues in the specified available in this space.
        /// </summary>        
        [HttpGet("list/board/{boardId:guid}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get issue list failed.")]
        [Obsolete("Obsolete API for v596 and older clients, use v2 endpoint instead")]
        public async Task<IActionResult> GetIssueListAsync596(CancellationToken token, [Required] Guid boardId, [FromQuery(Name = "offset")]  int offset = 0, [FromQuery(Name = "limit")][Range(1, 1000)] int limit = 50, [FromQuery(Name = "includeActive")] bool includeActive = true, [FromQuery(Name = "includeArchived")] bool includeArchived = false, [FromQuery(Name = "includeSnoozed")] bool includeSnoozed = false)
        {            
            // This is the older offset-style list, marked obsolete. It authorizes exactly like the
            // cursor endpoint and calls the same service method.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesList, CancellationToken.None);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            // Asks for a single page with Limit int.MaxValue and no cursor, so the first page the
            // service returns is the complete list it produces for this board and filter set.
            var issues = await _issuesService.GetIssuesForBoard(_currentContext.InitiatorContext, space, boardId, null, includeActive, includeArchived, includeSnoozed,
                new CursorPaginationParams { Limit = int.MaxValue, Cursor = null }, token);
            // Only issues.Issues is mapped, through ToListDtoV1, so this response carries none of
            // the cursor data that the browse endpoint returns.
            return Ok(IssuesDtoBuilder.ToListDtoV1(issues.Issues));
        }
        #endregion

        #region Search

        /// <summary>
        /// Search issues with options as specified in the arguments.
        /// The API is used internally; no backward compatibility
        /// is guaranteed in case of API changes.
        /// </summary>
        [HttpGet("search")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Search for issues failed.")]
        public async Task<IActionResult> FindIssuesAsync(
            [FromQuery(Name = "systemState")][Required] SearchIssueQuery.SystemStateFilter systemState,
            [FromQuery(Name = "boardId")] Guid? boardId,
            [FromQuery(Name = "dateUpdated")] DateTime? dateUpdated,
            [FromQuery(Name = "typeCode")] string[] typeCodes,
            [FromQuery(Name = "stateId")] string[] stateIds,
            [FromQuery(Name = "assigneeId")] string[] assigneeIds = null,
            [FromQuery(Name = "dueDateRanges")] DateRangeIssueFilterDto[] dateRanges = null,
            [FromQuery(Name = "noDueDate")] bool noDueDate = false,
            [FromQuery(Name = "noAssignee")] bool noAssignee = false,
            [FromQuery(Name = "q")] string[] textQueries = null,
            [FromQuery(Name = "orderBy")] SearchIssueQuery.OrderByField orderBy = SearchIssueQuery.OrderByField.LastUpdated,
            [FromQuery(Name = "offset")] int offset = 0,
            [FromQuery(Name = "limit")] int limit = 150,
            CancellationToken token = default)
        {
            // Search is authorized with the same list operation as browsing. Unlike the board
            // endpoints, offset and limit carry no Range attribute and are passed to the query as
            // received, with a default limit of 150.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesList, CancellationToken.None);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            // Drops the time of day and marks the value as Local without converting it. For
            // example, a bound value of 15:42 on some day becomes 00:00 of the same calendar day,
            // Kind Local. A missing date stays null.
            var dateUpdatedLocal = dateUpdated.HasValue ? new DateTime(dateUpdated.Value.Year, dateUpdated.Value.Month, dateUpdated.Value.Day, 0, 0, 0, DateTimeKind.Local) : default(DateTime?);
            // A missing assigneeIds parameter becomes an empty list. With noAssignee=true a null
            // element is appended, so assigneeId=a plus noAssignee=true gives [a, null], and
            // noAssignee alone gives [null].
            var assigneeIdsEffective = (assigneeIds ?? Array.Empty<string>()).ToList();
            if (noAssignee)
                assigneeIdsEffective.Add(null);
            // Type codes and state ids fall back to empty arrays. DueDateRanges and TextQueries
            // stay null when absent. Each date range DTO becomes a Tuple of its From and Till
            // values.
            var searchQuery = new SearchIssueQuery()
            {
                BoardId = boardId,
                IssueTypeCodes = typeCodes ?? Array.Empty<string>(),
                IssueStateIds = stateIds ?? Array.Empty<string>(),
                DateUpdatedLocal = dateUpdatedLocal,
                DueDateRanges = dateRanges?.Select(dr => Tuple.Create(dr.From, dr.Till)).ToArray(),
                IncludeNoDueDate = noDueDate,
                AssigneeIds = assigneeIdsEffective,
                TextQueries = textQueries,
                OrderBy = orderBy,
                SystemState = systemState,
                Offset = offset,
                Limit = limit
            };            
            // The service takes the space before the initiator context here, the reverse of the
            // argument order used by GetIssuesForBoard and GetIssue.
            var issues = await _issuesService.SearchIssuesForBoard(space, _currentContext.InitiatorContext, searchQuery, token);
            return Ok(IssuesDtoBuilder.ToListDto(issues));
        }
        #endregion
        #region Get Issue

        /// <summary>
        /// Returns issue by its slug.
        /// </summary>
        [HttpGet("item/{slug}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get issue failed.")]
        public async Task<IActionResult> GetIssue([Required] string slug, CancellationToken token)
        {
            // Reading a single issue needs only the list operation. A null result gives a bare 404
            // with no body, while PatchIssue returns a 404 that carries a message.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesList, CancellationToken.None);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            var issue = await _issuesService.GetIssue(_currentContext.InitiatorContext, space, slug, token);
            if (issue == null)
                return NotFound();
            return Ok(IssuesDtoBuilder.ToDto(issue));
        }
        #endregion
        #region Create and modify
        /// <summary>
        /// Forwards an issue/issues to a board.
        /// </summary>
        [HttpPost("item/forward")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Forwarding the issue(s) failed.")]
        public async Task<IActionResult> ForwardIssues([FromBody] ForwardIssueRequestDto dto, CancellationToken token)
        {
            // The body is validated before authorization. An invalid request therefore gets a 400
            // from ErrorResponseBuilder even when the caller would fail the forward check.
            var space = _currentContext.Space;
            if (!TryValidateModel(dto))
                return ErrorResponseBuilder.BadArguments(ModelState);
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesForward, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            // A single IssueId takes precedence. When it has a value, it is wrapped in a
            // one-element array and IssueIds is ignored. Otherwise IssueIds is passed as given.
            var issues = await _issuesService.ForwardIssues(space, _currentContext.InitiatorContext, dto.IssueId.HasValue ? new[] { dto.IssueId.Value } : dto.IssueIds, dto.TargetBoardId, token);
            return Ok(IssuesDtoBuilder.ToListDto(issues));
        }

        /// <summary>
        /// Restores an issue/issues from the system state "Archived" or "Pending".
        /// </summary>
        [HttpPost("item/restore")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Restoring the issue(s) failed.")]
        public async Task<IActionResult> RestoreIssues([FromBody] RestoreIssueRequestDto dto, CancellationToken token)
        {
            // Validation again runs before the restore authorization. The issue ids and the target
            // board go to the service unchanged, and the restored issues are returned as a list.
            var space = _currentContext.Space;
            if (!TryValidateModel(dto))
                return ErrorResponseBuilder.BadArguments(ModelState);
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesRestore, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            var issues = await _issuesService.RestoreIssues(space, _currentContext.InitiatorContext, dto.IssueIds, dto.TargetBoardId, token);

            return Ok(IssuesDtoBuilder.ToListDto(issues));
        }

        /// <summary>
        /// Creates a new issue and returns its body.
        /// </summary>
        [HttpPost("item")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Creating the issue failed.")]
        public async Task<IActionResult> CreateIssue([FromBody] CreateIssueRequestDto dto, CancellationToken token)
        {
            // No TryValidateModel call is made here. The body is authorized, converted by
            // IssuesDtoBuilder and handed to the service as built.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesCreate, token);

            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);

            // The author name comes from IdentityHelper, which is given both the user identity and
            // the connection's remote IP address. It is passed into the create request together
            // with the initiator context.
            var issueRequest = IssuesDtoBuilder.ToCreateIssueRequest(dto, IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress), _currentContext.InitiatorContext);
            try
            {
                // A ConstraintException from the service becomes a 409 Conflict only when the
                // request carried an IdempotencyKey. Without a key, the exception is left to the
                // configured API error handler.
                IssueEntity createdIssue = await _issuesService.CreateIssue(space, issueRequest, token);
                return Ok(IssuesDtoBuilder.ToDto(createdIssue));

            }
            catch (ConstraintException ex) when (dto.IdempotencyKey != null)
            {
                return ErrorResponseBuilder.Conflict(ex.Message);
            }
        }

        /// <summary>
        /// Sets the system state to an issue/issues.
        /// </summary>
        [HttpPost("item/setSystemState")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Setting the state of an issue failed.")]
        public async Task<IActionResult> SetSystemState([FromBody] SetIssueSystemStateRequestDto dto, CancellationToken token)
        {
            // Only the list operation is authorized here. The request that IssuesDtoBuilder builds
            // carries the initiator context to SetSystemState, and the changed issues come back as
            // a list.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesList, token);

            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);

            var request = IssuesDtoBuilder.ToSetIssueSystemStateRequest(dto, _currentContext.InitiatorContext);
            var issues = await _issuesService.SetSystemState(space, request, token);
            return Ok(IssuesDtoBuilder.ToListDto(issues));
        }

        /// <summary>
        /// Sets the system state to an issue/issues.
        /// </summary>
        [HttpPost("item/{issueSlug}/setSystemState")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Setting the system state of an issue failed.")]
        public async Task<IActionResult> SetSystemState([Required(AllowEmptyStrings = false)] string issueSlug, [FromBody] IssueSystemStateDto dto, CancellationToken token)
        {
            // The slug must be non-empty by its Required attribute. Like the batch overload, this
            // action checks only the list operation.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesList, token);

            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);

            // FromDto converts the requested system state before the call. The result is mapped
            // with ToListDto even though a single slug is addressed.
            var issues = await _issuesService.SetSystemStateBySlug(space, issueSlug, IssuesDtoBuilder.FromDto(dto), _currentContext.InitiatorContext, token);

            return Ok(IssuesDtoBuilder.ToListDto(issues));
        }

        /// <summary>
        /// Updates an existing issue. Replaces whole issue content with the one provided in the request DTO.
        /// </summary>
        [HttpPut("item/{issueSlug}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Updating the issue failed.")]
        public async Task<IActionResult> PutIssue([Required(AllowEmptyStrings = false)] string issueSlug, [FromBody] UpdateIssueRequestDto dto, CancellationToken token)
        {
            // The whole issue content is replaced from the DTO. No existing entity is loaded, so
            // null goes to ToUpdateIssueRequest and no ETag is set, unlike PatchIssue.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesModify, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            var updateIssueRequest = IssuesDtoBuilder.ToUpdateIssueRequest(issueSlug, null, dto, IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress), _currentContext.InitiatorContext);
            try
            {
                // The catch filter rewrites an OperationNotAuthorizedException only when the
                // client reported a version, checked with OptionExt.IsSome before Value is read.
                // That version must be below 5.9.7, and at least one failure must be an
                // IssueAuthorizationRequirement for restore, snooze or archive. The new exception
                // keeps the same failures. Every other case propagates unchanged.
                var issue = await _issuesService.UpdateIssue(space, updateIssueRequest, token);
                return Ok(IssuesDtoBuilder.ToDto(issue));

            }
            catch (OperationNotAuthorizedException ex) when (OptionExt.IsSome(_currentContext.InitiatorContext.ClientDetails.clientVersion)
                && _currentContext.InitiatorContext.ClientDetails.clientVersion.Value < new Version(5, 9, 7)
                && ex.Failures.Any(f => f.Item1 is IssueAuthorizationRequirement r && (r.OperationName.IsIssuesRestore || r.OperationName.IsIssuesSnooze || r.OperationName.IsIssuesArchive)))
            {
                // Older clients may try to move the issue to a state they are not allowed to set - explain why we cannot proceed.
                throw new OperationNotAuthorizedException("You are not allowed to update the issue state in the requested way. Upgrading your TordaNix Desktop installation may help resolve this issue.", ex.Failures);
            }
        }

        /// <summary>
        /// Updates an existing issue. Partially updates issue content with the patch document.
        /// </summary>
        [HttpPatch("item/{issueSlug}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Patching the issue failed.")]
        public async Task<IActionResult> PatchIssue([Required(AllowEmptyStrings = false)] string issueSlug, [FromBody] Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<UpdateIssueRequestDto> patchDoc, CancellationToken token)
        {
            // Patching loads the current issue, converts it to an UpdateIssueRequestDto, applies
            // the patch and validates the result. Only then does it send a full update, tied to
            // the loaded ETag.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesModify, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            // A missing slug ends the request here with a 404 message naming the slug, before any
            // patch is applied.
            var issueEntity = await _issuesService.GetIssue(_currentContext.InitiatorContext, space, issueSlug, token);
            if (issueEntity == null)
                return ErrorResponseBuilder.NotFound("Issue with slug " + issueSlug + " not found");            
            var dto = IssuesDtoBuilder.ToPatchableDto(issueEntity);
            // ApplyPatchDoc records patch errors in ModelState and returns the patched DTO. The
            // first IsValid check rejects operations that could not be applied before validation
            // runs.
            dto = IssuesDtoBuilder.ApplyPatchDoc(dto, patchDoc, ModelState);
            if (!ModelState.IsValid)
                return ErrorResponseBuilder.BadArguments(ModelState);
            // The boolean result is not used. TryValidateModel adds DataAnnotations errors to the
            // same ModelState, and the following IsValid check reads them.
            TryValidateModel(dto);
            if (!ModelState.IsValid)
                return ErrorResponseBuilder.BadArguments(ModelState); // Preserve the same error response as from DataAnnotations.
            // Unlike PutIssue, the loaded entity is passed in alongside the patched DTO.
            var updateIssueRequest = IssuesDtoBuilder.ToUpdateIssueRequest(issueSlug, issueEntity, dto, IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress), _currentContext.InitiatorContext);
            // Binds the update to the ETag of the entity that the patch was applied to. The update
            // therefore names the exact version the patched DTO was derived from.
            updateIssueRequest.ExpectedETag = issueEntity.ETag;
            var issue = await _issuesService.UpdateIssue(space, updateIssueRequest, token);
            return Ok(IssuesDtoBuilder.ToDto(issue));
        }

        #endregion
        #region Delete
        /// <summary>
        /// Deletes the specified issue.
        /// </summary>
        [HttpDelete("item/{issueId:guid}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Deleting the issue failed.")]
        public async Task<IActionResult> DeleteIssue(Guid issueId, CancellationToken token)
        {
            // Issues are deleted by Guid, not by slug. A false result from the service becomes a
            // 404, and success returns 204 with no body.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesDelete, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            var success = await _issuesService.DeleteIssue(space, _currentContext.InitiatorContext, issueId, token);
            if (!success)
                return NotFound();
            return NoContent();
        }
        #endregion

        #region Settings

        /// <summary>
        /// Returns settings, including issue type and state codes, associated with the specified space.
        /// </summary>        
        [HttpGet("settings")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get settings failed.")]
        public async Task<IActionResult> GetSettings(CancellationToken token)
        {
            // Reading settings has its own operation, IssuesGetSettings, separate from the list
            // operation used by the read endpoints.
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesGetSettings, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            var settings = await _issuesService.GetSettings(space, _currentContext.InitiatorContext, token);
            return Ok(IssuesDtoBuilder.ToSettingsDto(settings));
        }
        /// <summary>
        /// Sets settings, including issue type and state codes, associated with the specified space.
        /// </summary>
        [HttpPut("settings")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Update settings failed.")]
        public async Task<IActionResult> SetSettings([FromBody] IssueSpaceSettingsDto dto, CancellationToken token)
        {
            var space = _currentContext.Space;
            var userAuthCheckResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), IssuesOperations.IssuesSetSettings, token);
            if (!userAuthCheckResult.Succeeded)
                return AuthorizationChallengeResponse(_currentContext, userAuthCheckResult, AuthorizationFailedMessage);
            // The DTO is converted to a settings entity before the call. The response maps the
            // settings returned by the service, not the submitted DTO.
            var settings = IssuesDtoBuilder.ToSettingsEntity(dto);
            var updatedSettings = await _issuesService.SetSettings(space, _currentContext.InitiatorContext, settings, token);
            return Ok(IssuesDtoBuilder.ToSettingsDto(updatedSettings));
        }
        #endregion

        /// <summary>
        /// In this controller it runs only after a failed authorization. If the space's data
        /// catalog is disabled, every such failure is reported as "Catalog is disabled." regardless
        /// of the failed requirement. Otherwise the base class builds the response with the
        /// supplied default message.
        /// </summary>
        protected override IActionResult AuthorizationChallengeResponse(ICurrentContext currentContext, AuthorizationResult authorizationResult, string defaultForbiddenMessage)
        {
            if (!currentContext.Space.SpaceFeatures.DataCatalog.IsEnabled) //NOTE: Having an issue tracker (boards) without data catalog is not possible.
                return ErrorResponseBuilder.Forbidden("Catalog is disabled.");
            return base.AuthorizationChallengeResponse(currentContext, authorizationResult, defaultForbiddenMessage);
        }
    }
}
