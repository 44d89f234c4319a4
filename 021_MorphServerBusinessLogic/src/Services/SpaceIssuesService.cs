/*
 * Manages issues on boards within a space: creating, editing, archiving, snoozing, restoring,
 * forwarding between boards, deleting, listing and counting them, and reading and writing the
 * space's issue settings. Caller-facing operations first check the caller's permission on the
 * space through the authorization service. The scheduled state transition instead runs under a
 * system initiator with no check. All of them work against per-space repositories obtained from
 * the catalog orchestrator, and after a successful write they enqueue created, updated, deleted or
 * assigned events on the event bus. Issues returned to callers are usually passed through the two
 * populate helpers, which fill in attachment display data and the assignee's user name. A single
 * semaphore per instance serializes every public method except the slug-based state setter, which
 * delegates to the locked one.
 */
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Services;
using System.Data.SQLite;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Scheduler;
using Morph.CSContracts.Logging;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services;

public class SpaceIssuesService : ISpaceIssuesService
{
    /// <summary>
    /// Events are enqueued only after the repository write has succeeded; for creates and updates,
    /// only after the issue has been read back.
    /// </summary>
    private readonly IEventBusPipe<SpaceIssuesService> _eventBusPipe;
    private readonly ISpaceCatalogServicesOrchestrator _spaceCatalogServicesOrchestrator;
    private readonly IInitiatorContextFactory _initiatorContextFactory;
    private readonly ISpaceTasksServicesOrchestrator _tasksServicesOrchestrator;
    private readonly IAuthorizationService _authorizationService;
    private readonly IUsersQueryService _usersQueryService;
    /// <summary>
    /// One permit shared by all locking public methods, so at most one issue operation runs at a
    /// time per instance. SemaphoreSlim is not reentrant: code that already holds it must not await
    /// another public method that waits on it, or it waits forever.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public SpaceIssuesService(IEventBusPipe<SpaceIssuesService> eventBusPipe,
        ISpaceCatalogServicesOrchestrator spaceCatalogServicesOrchestrator,
        IInitiatorContextFactory initiatorContextFactory,
        ISpaceTasksServicesOrchestrator tasksServicesOrchestrator,
        IAuthorizationService authorizationService,
        IUsersQueryService usersQueryService)
    {
        _eventBusPipe = eventBusPipe;
        _spaceCatalogServicesOrchestrator = spaceCatalogServicesOrchestrator;
        _initiatorContextFactory = initiatorContextFactory;
        _tasksServicesOrchestrator = tasksServicesOrchestrator;
        _authorizationService = authorizationService;
        _usersQueryService = usersQueryService;
    }

    /// <summary>
    /// Validates the request against the board and the space's issue settings, builds the entity
    /// with a freshly generated slug and writes it under a new Guid. It then reads the issue back,
    /// so the returned and announced issue reflects what the repository stored. Validation failures
    /// raise DataValidationError naming the offending field.
    /// </summary>
    public async Task<IssueEntity?> CreateIssue(IServerSpace space, CreateIssueRequest createIssueRequest,
        CancellationToken token)
    {
        // The wait sits before the try, so a wait cancelled by the token never reaches the finally
        // and never releases a permit it did not take.
        await _semaphore.WaitAsync(token);
        try
        {
            // Permission is checked before any lookup, so a caller without the right gets the
            // permission failure rather than validation errors about boards, types or states.
            await _authorizationService.EnsurePermissionAsync(
                createIssueRequest.InitiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesCreate,
                "You are not allowed to create issues in this space",
                token
            );

            var board = _spaceCatalogServicesOrchestrator
                .GetBoardsRepository(space)
                .Get(createIssueRequest.BoardId);

            var issuesRepository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            var boardsRepository = _spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
            var catalogRepository = _spaceCatalogServicesOrchestrator.GetRepository(space);

            // A missing board is rejected before any issue number is requested for it.
            if (board == null) throw new DataValidationError("BoardId", "Board not found");
            var settings = issuesRepository.GetSettings();

            // Type and state must match an Id in the current settings exactly, so entries removed
            // from the settings can no longer be used for new issues.
            var issueType = await FindIssueType(settings, createIssueRequest.IssueTypeCode, token);
            if (issueType == null) throw new DataValidationError("IssueTypeCode", "Issue type not found");

            var issueState = await FindIssueState(settings, createIssueRequest.StateId, token);
            if (issueState == null) throw new DataValidationError("StateId", "Such issue state not found");

            // An assignee is optional; when given, it must resolve to an existing user, and only
            // that user's id is stored on the issue.
            UserAccountEntity? user = null;
            if (createIssueRequest.Assignee != null)
            {
                var maybeUser = await _usersQueryService.TryResolveUserAsync(createIssueRequest.Assignee);
                if (maybeUser.IsNone()) throw new DataValidationError("Assignee", "User not found");
                user = maybeUser.Value;
            }

            // Attachments are resolved before the slug is built, so an invalid attachment is
            // rejected without calling CreateNextIssueNumber.
            var attachments = await ResolveIssueAttachments(
                catalogRepository,
                createIssueRequest.Attachments,
                token
            );

            // A blank or whitespace IdempotencyKey is replaced by "auto." plus a new Guid, so
            // every stored issue carries a key. The slug is generated while the initializer runs,
            // e.g. board code "OPS" with next number 12 gives "OPS-12".
            var issue = new IssueEntity
            {
                Title = createIssueRequest.Title,
                Description = createIssueRequest.Description,
                BoardId = createIssueRequest.BoardId,
                Slug = await CreateNewIssueSlug(board, issuesRepository, boardsRepository, token),
                IssueType = issueType,
                State = issueState,
                SystemState = new IssueSystemState.ActiveState
                {
                    AutoArchiveDateUTC = createIssueRequest.AutoArchiveDate
                },
                Attachments = attachments,
                CustomProperties = createIssueRequest.CustomProperties,
                AssignedTo = IssueAssignee.FromOptionalUserId(user?.UserId),
                DueDateLocal = createIssueRequest.DueDateLocal,
                IdempotencyKey = string.IsNullOrWhiteSpace(createIssueRequest.IdempotencyKey)
                    ? $"auto.{Guid.NewGuid()}"
                    : createIssueRequest.IdempotencyKey
            };

            // The id is chosen here, not by the repository; a zero row count from Create is
            // treated as a failed insert.
            var issueId = Guid.NewGuid();
            if (issuesRepository.Create(issueId, issue) == 0) throw new Exception("Failed to create issue");
            // Re-reading returns the stored form rather than the in-memory entity that was
            // written.
            var result = issuesRepository.Get(issueId);

            if (result != null)
            {
                // Attachment display data and the assignee name are filled in before the issue is
                // returned or announced.
                result.Attachments = await PopulateIssueAttachments(result.Attachments, space, token);
                await PopulateAssignedToUsername(result, token);
            }

            // The created event goes out first. A separate assigned event follows only when an
            // assignee is set, with None as the previous assignee.
            NotifyIssueCreated(space, result, createIssueRequest.InitiatorContext);
            
            if (result != null && result.AssignedTo.IsSome())
            {
                NotifyIssueAssigned(space, result, IssueAssignee.None, createIssueRequest.InitiatorContext);
            }
            
            return result;
        }
        catch (SQLiteException e)
        {
            // A SQLite UNIQUE constraint violation reaches the caller as a validation error and is
            // not logged; any other SQLite error is logged and rethrown unchanged. Exceptions of
            // other types pass through untouched.
            if (e.ResultCode == SQLiteErrorCode.Constraint && e.Message.Contains("UNIQUE constraint failed"))
            {
                throw new DataValidationError("createIssueRequest", "Issue already exists");
            }

            Loggers.WebConsole.Error(e, "Failed to create issue");
            throw;
        }
        finally
        {
            // Released in finally, so a validation error, permission failure or cancellation after
            // the wait does not leave the semaphore held.
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Converts request attachments into entities in request order, resolving catalog assets given
    /// by path to their catalog id. The work is synchronous, and the list is wrapped in a completed
    /// task. Cancellation is checked before each item, and the first invalid item throws, so the
    /// caller gets either every attachment or an exception. An empty request list yields an empty
    /// list.
    /// </summary>
    private Task<List<IssueAttachmentEntity>> ResolveIssueAttachments(CatalogRepository repository,
        List<SetIssueAttachmentRequest> attachments, CancellationToken token)
    {
        var resolvedAttachments = new List<IssueAttachmentEntity>();
        foreach (var attachment in attachments)
        {
            token.ThrowIfCancellationRequested();
            switch (attachment)
            {
                case SetIssueAttachmentRequest.SetCatalogAssetReference setCatalogAsset:
                    var assetId = setCatalogAsset.Id;
                    // An asset may be named by Id or by Path, never both.
                    if (!string.IsNullOrWhiteSpace(setCatalogAsset.Path) && setCatalogAsset.Id.HasValue)
                    {
                        throw new DataValidationError("Path",
                            "Both Id and Path are specified for asset attachment");
                    }

                    // When only a path is given, it is looked up in the catalog and replaced by
                    // the found item's id.
                    if (!string.IsNullOrWhiteSpace(setCatalogAsset.Path))
                    {
                        var catalogEntity = repository.Get(setCatalogAsset.Path, CatalogRetrievalOptions.None);
                        if (catalogEntity == null)
                        {
                            throw new DataValidationError("Path", "Attached catalog item not found");
                        }

                        assetId = catalogEntity.Id;
                    }

                    // When neither an Id nor a resolvable path was given, assetId is still null
                    // here and the item is rejected under "Id".
                    resolvedAttachments.Add(new IssueAttachmentEntity.CatalogAssetReference
                    {
                        Id = assetId ?? throw new DataValidationError("Id", "Attached catalog item not found"),
                        UseNonDefaultParameters = setCatalogAsset.UseNonDefaultParameters,
                        PromptForParameters = setCatalogAsset.PromptForParameters,
                        ParameterValues = setCatalogAsset.ParameterValues
                    });
                    break;
                // File, folder, server task and web link references are copied through without
                // checking that their targets exist.
                case SetIssueAttachmentRequest.SetFileReference setFileReference:
                    resolvedAttachments.Add(new IssueAttachmentEntity.FileReference
                    {
                        Path = setFileReference.Path
                    });
                    break;
                case SetIssueAttachmentRequest.SetFolderReference setFolderReference:
                    resolvedAttachments.Add(new IssueAttachmentEntity.FolderReference
                    {
                        Path = setFolderReference.Path
                    });
                    break;
                case SetIssueAttachmentRequest.SetServerTaskReference serverTaskReference:
                    resolvedAttachments.Add(new IssueAttachmentEntity.ServerTaskReference
                    {
                        Id = serverTaskReference.Id,
                        UseNonDefaultParameters = serverTaskReference.UseNonDefaultParameters,
                        PromptForParameters = serverTaskReference.PromptForParameters,
                        ParameterValues = serverTaskReference.ParameterValues
                    });
                    break;
                case SetIssueAttachmentRequest.SetWebLinkReference setWebLinkReference:
                    resolvedAttachments.Add(new IssueAttachmentEntity.WebLinkReference
                    {
                        Url = setWebLinkReference.Url,
                        Text = setWebLinkReference.Text
                    });
                    break;
                // Any other request subtype is rejected, so a new attachment kind needs its own
                // case here before it can be saved.
                default:
                    throw new ArgumentOutOfRangeException(nameof(attachment));
            }
        }

        return Task.FromResult(resolvedAttachments);
    }

    /// <summary>
    /// Moves a batch of issues to one system state. The permission required depends only on the
    /// target kind, through EnsureCanChangeSystemState; no modify permission is checked. All issues
    /// are loaded and null-checked before any is written, so one unknown id aborts the batch with
    /// nothing changed.
    /// </summary>
    public async Task<IssueEntity[]> SetSystemState(IServerSpace space, SetIssueSystemStateRequest setStateRequest,
        CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            try
            {
                await EnsureCanChangeSystemState(space, setStateRequest.InitiatorContext, setStateRequest.SystemState, token);

                var failed = new HashSet<string>();
                var issuesRepository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
                var issues = setStateRequest.IssueIds.Select(x => issuesRepository.Get(x)).ToArray();
                foreach (var issue in issues)
                {
                    if (issue == null) throw new DataValidationError("IssueIds", "Issue not found");
                    issue.SystemState = setStateRequest.SystemState;
                }

                foreach (var issue in issues)
                {
                    // Each write passes the ETag the issue was just read with, so a zero row count
                    // marks that issue as failed and its slug is collected.
                    if (issuesRepository.Update(issue.Id, issue, issue.ETag) == 0)
                    {
                        failed.Add(issue.Slug);
                    }
                }

                // Writes that succeeded before this point stay in place. The exception is raised
                // before the event loop, so no update events are sent for any issue in the batch.
                if (failed.Count > 0) throw new Exception("Failed to update issues: " + string.Join(", ", failed));
                foreach (var issue in issues)
                {
                    NotifyIssueUpdated(space, issue, setStateRequest.InitiatorContext);
                }

                // Returns the in-memory entities with the new state applied, not a re-read; their
                // attachment display data and assignee names are not populated.
                return issues;
            }
            catch (SQLiteException e)
            {
                Loggers.WebConsole.Error(e, "Failed to update issues");
                throw;
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Resolves the slug to an id and delegates to SetSystemState. Taking the semaphore here would
    /// deadlock, because SetSystemState waits on it and SemaphoreSlim is not reentrant; the slug
    /// lookup therefore runs outside the lock.
    /// </summary>
    public Task<IssueEntity[]> SetSystemStateBySlug(IServerSpace space, string issueSlug,
        IssueSystemState issueSystemState, InitiatorContext initiatorContext, CancellationToken token)
    {
        var issue = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space).GetBySlug(issueSlug);
        if (issue == null) throw new DataValidationError("issueSlug", "Issue not found");

        return SetSystemState(
            space,
            new SetIssueSystemStateRequest
            {
                InitiatorContext = initiatorContext,
                IssueIds = new[] { issue.Id },
                SystemState = issueSystemState
            },
            token
        );
    }

    /// <summary>
    /// Returns the space's issue types and states after an IssuesGetSettings permission check.
    /// </summary>
    public async Task<IssueSpaceSettingsEntity> GetSettings(IServerSpace space, InitiatorContext initiatorContext,
        CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesGetSettings,
                "You are not allowed to get issue settings in this space",
                token
            );

            return _spaceCatalogServicesOrchestrator.GetIssuesRepository(space).GetSettings();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public async Task<IssueSpaceSettingsEntity> SetSettings(IServerSpace space, InitiatorContext initiatorContext,
        IssueSpaceSettingsEntity settings, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesSetSettings,
                "You are not allowed to set issues settings in this space",
                token
            );

            var repository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            // A false result raises an exception. On success the settings are read back, so the
            // caller sees the stored form.
            if (!repository.SetSettings(settings))
            {
                throw new Exception("Failed to update settings - please try again.");
            }

            return repository.GetSettings();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Deletes by id and reports whether any row was removed. The deleted event is raised only in
    /// that case, so an unknown or already deleted id returns false and raises nothing.
    /// </summary>
    public async Task<bool> DeleteIssue(IServerSpace space, InitiatorContext initiatorContext, Guid issueId,
        CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesDelete,
                "You are not allowed to delete issues in this space",
                token
            );

            var repository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            var isDeleted = repository.Delete(issueId) > 0;
            if (isDeleted)
            {
                NotifyIssueDeleted(space, issueId, initiatorContext);
            }
            return isDeleted;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public async Task<SearchIssueResult> SearchIssuesForBoard(IServerSpace space, InitiatorContext initiatorContext,
        SearchIssueQuery query, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesList,
                "You are not allowed to list issues in this space",
                token
            );

            var repository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            // Asks for one row more than the limit: with Limit 20, a 21st row sets HasMore to
            // true, and only the first 20 are returned.
            var issues = repository.SearchForIssues(
                query.BoardId,
                query.DateUpdatedLocal,
                query.SystemState,
                query.IssueTypeCodes,
                query.IssueStateIds,
                query.DueDateRanges,
                query.IncludeNoDueDate,
                query.AssigneeIds,
                query.TextQueries,
                query.OrderBy,
                query.Limit + 1,
                query.Offset
            );

            // Null rows are skipped. Issues are enriched in place, so the Take below returns the
            // enriched objects.
            foreach (var issue in issues.Where<IssueEntity?>(issue => issue != null).Select(issue => issue!))
            {
                issue.Attachments = await PopulateIssueAttachments(issue.Attachments, space, token);
                await PopulateAssignedToUsername(issue, token);
            }

            return new SearchIssueResult
            {
                Issues = issues.Take(query.Limit).ToList(),
                HasMore = issues.Count > query.Limit
            };
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Lets the repository unsnooze issues up to the given time in one call. It then raises an
    /// update event for each returned issue, attributed to a system initiator for this service. No
    /// permission check runs here.
    /// </summary>
    public async Task ExecuteStateTransitions(IServerSpace space, DateTime till, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            var unsnoozedIssues = _spaceCatalogServicesOrchestrator
                .GetIssuesRepository(space)
                .UnsnoozeIssues(till, token);
            
            if (unsnoozedIssues.Count > 0)
            {
                Loggers.WebConsole.Debug("Unsnoozed {Count} issues", unsnoozedIssues.Count);
            }
            
            foreach (var issue in unsnoozedIssues)
            {
                NotifyIssueUpdated(space, issue, _initiatorContextFactory.ForSystemModule<SpaceIssuesService>());
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Applies a full edit to an issue found by slug, writes it against the caller's expected ETag
    /// and re-reads it. Archived issues keep their content, and only the system state from the
    /// request is applied to them. Otherwise every editable field is replaced from the request, so
    /// a client must send the current values of fields it does not mean to change.
    /// </summary>
    public async Task<IssueEntity?> UpdateIssue(IServerSpace space, UpdateIssueRequest updateIssueRequest,
        CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                updateIssueRequest.InitiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesModify,
                "You are not allowed to modify issues in this space",
                token
            );

            var issuesRepository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            var settings = issuesRepository.GetSettings();
            var issue = issuesRepository.GetBySlug(updateIssueRequest.Slug);

            if (issue == null) throw new DataValidationError("Slug", "Issue not found");

            // Moving an issue to a different kind of system state, for example from active to
            // archived, needs the permission for that target kind. Keeping the same kind needs
            // only modify rights. A null target keeps the current state and skips the check, which
            // rejects anything other than active, archived or snoozed.
            if (updateIssueRequest.SystemState != null && issue.SystemState?.IsSameSystemStateType(updateIssueRequest.SystemState) != true)
            {
                await EnsureCanChangeSystemState(space, updateIssueRequest.InitiatorContext, updateIssueRequest.SystemState, token);
            }
            
            // Captured before the edit, so the assigned event can report who held the issue
            // before.
            var previousAssignee = issue.AssignedTo;
            
            // If the issue is archived, we don't allow to modify it without restoring it first
            if (issue.SystemState is not IssueSystemState.ArchivedState)
            {
                // Resolved first, so an invalid attachment aborts the edit before any field on the
                // loaded issue is changed.
                var attachments = await ResolveIssueAttachments(
                    _spaceCatalogServicesOrchestrator.GetRepository(space),
                    updateIssueRequest.Attachments,
                    token
                );

                issue.Title = updateIssueRequest.Title;
                issue.Description = updateIssueRequest.Description;
                issue.IssueType = await FindIssueType(settings, updateIssueRequest.Type, token);
                issue.Attachments = attachments;
                issue.CustomProperties = updateIssueRequest.CustomProperties;
                // An assignee that is given but cannot be resolved is rejected; when the lookup
                // yields no user and none was asked for, the issue becomes unassigned.
                var user = await _usersQueryService.TryResolveUserAsync(updateIssueRequest.Assignee);
                if (user.IsNone() && updateIssueRequest.Assignee != null)
                    throw new DataValidationError("Assignee", "Assignee not found");
                issue.AssignedTo = user.IsSome()
                    ? IssueAssignee.FromOptionalUserId(user.Value.UserId)
                    : IssueAssignee.None;
                issue.DueDateLocal = updateIssueRequest.DueDateLocal;

                if (issue.IssueType == null)
                {
                    if (updateIssueRequest.TypeWasModified) 
                        throw new DataValidationError("Type", "Issue type not found");
                    // Ok, seems this issue type is no longer exists, but it should still work if it was not modified
                    issue.IssueType = new IssueTypeEntity { Id = updateIssueRequest.Type };
                }

                issue.State = await FindIssueState(settings, updateIssueRequest.State, token);
                if (issue.State == null)
                {
                    if (updateIssueRequest.StateWasModified) 
                        throw new DataValidationError("State", "Such issue state was not found");
                    // Ok, seems this state not longer exists, but it should still work if it was not modified
                    issue.State = new IssueStateEntity { Id = updateIssueRequest.State };
                }
            }


            // A null SystemState in the request keeps the current one. This line also runs for
            // archived issues, which is how an archived issue can be moved to another state.
            issue.SystemState = updateIssueRequest.SystemState ?? issue.SystemState;
            // The write succeeds only when the stored ETag still matches the one the client sent;
            // otherwise zero rows change and the caller is told to retry.
            if (issuesRepository.Update(issue.Id, issue, updateIssueRequest.ExpectedETag) == 0)
            {
                throw new Exception("Another user has updated the issue, please try again.");
            }

            var result = issuesRepository.Get(issue.Id);
            if (result != null)
            {
                result.Attachments = await PopulateIssueAttachments(result.Attachments, space, token);
                await PopulateAssignedToUsername(result, token);
            }

            NotifyIssueUpdated(space, result, updateIssueRequest.InitiatorContext);
            
            if (result != null && result.AssignedTo.IsSome())
            {
                // Assignee ids are compared as strings. An assigned event is raised only when the
                // issue now has an assignee different from before, so unassigning or saving the
                // same assignee raises none.
                if (result.AssignedTo.Id.AsString() != previousAssignee.Id?.AsString())
                {
                    NotifyIssueAssigned(space, result, previousAssignee, updateIssueRequest.InitiatorContext);
                }
            }

            return result;
        }
        catch (SQLiteException e)
        {
            Loggers.WebConsole.Error(e, "Failed to update issue");
            throw;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Builds a slug from the board code and a number from CreateNextIssueNumber, e.g. code "OPS"
    /// and number 12 give "OPS-12". A board without a code gives "ID-", then the board id as 32 hex
    /// digits, then the number. If the slug is taken, a new number is requested and tried, up to 25
    /// attempts. From the seventh attempt on, each clash is followed by a random 10 to 99 ms delay.
    /// After 25 clashes it logs and throws.
    /// </summary>
    private async Task<string> CreateNewIssueSlug(BoardEntity board, IssuesRepository issuesRepository,
        BoardsRepository repository,
        CancellationToken token)
    {
        var tries = 0;
        var random = new Random();
        do
        {
            var slug = string.IsNullOrWhiteSpace(board.Code)
                ? $"ID-{board.Id:N}-{repository.CreateNextIssueNumber(board.Id, token)}"
                : $"{board.Code}-{repository.CreateNextIssueNumber(board.Id, token)}";

            var existingEntity = issuesRepository.GetBySlug(slug);
            if (existingEntity == null)
            {
                if (tries > 0)
                    Loggers.WebConsole.Debug("Generated unique slug {Slug} after {Tries} tries", slug, tries);
                return slug;
            }

            if (tries > 5) await Task.Delay(random.Next(10, 100), token);
        } while (++tries < 25);

        Loggers.WebConsole.Error("Failed to generate a unique slug for the issue after {Tries} tries", tries);
        throw new Exception("Failed to generate a unique slug for the issue");
    }

    private Task<IssueStateEntity?> FindIssueState(IssueSpaceSettingsEntity settings,
        string stateId, CancellationToken token)
    {
        // Exact ordinal match of Id against the settings' states; null when nothing matches.
        return Task.FromResult(settings.IssueStates.FirstOrDefault(x => x.Id == stateId));
    }

    private Task<IssueTypeEntity?> FindIssueType(IssueSpaceSettingsEntity issuesRepository,
        string issueTypeCode, CancellationToken token)
    {
        // Same lookup over the settings' issue types, matching Id against the given type code.
        return Task.FromResult(issuesRepository.IssueTypes.FirstOrDefault(x => x.Id == issueTypeCode));
    }

    /// <summary>
    /// Restore issues from the archive.
    /// </summary>
    /// <param name="space"></param>
    /// <param name="initiatorContext">Identity of the user who starts this operation.</param>
    /// <param name="issueIds">List of issue identities to restore.</param>
    /// <param name="targetBoardId">Optional destination board for restored issues. If not specified the source board will be used.</param>
    /// <param name="token"></param>
    /// <returns>A list of IssueEntities affected by this operation.</returns>
    public async Task<IssueEntity[]> RestoreIssues(IServerSpace space, InitiatorContext initiatorContext,
        Guid[] issueIds,
        Guid? targetBoardId, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            try
            {
                await _authorizationService.EnsurePermissionAsync(
                    initiatorContext,
                    new SpaceResource(space),
                    IssuesOperations.IssuesRestore,
                    "You are not allowed to restore issues in this space",
                    token
                );

                var issuesRepository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
                var boardsRepository = _spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
                // Only archived issues reach the journal, so requested issues that are not
                // archived are left alone.
                var journal = await BuildIssueOpJournal(issuesRepository, boardsRepository, issueIds, targetBoardId,
                    true, token);
                // Restored slugs are stored upper-cased. Without a target board, each issue's own
                // board is used, so its slug is kept.
                var restoreRequests = journal.Select(t => new IssuesRepository.RestoreIssueRequest
                {
                    TargetBoardId = targetBoardId,
                    IssueId = t.Issue.Id,
                    Slug = t.NewSlug?.ToUpperInvariant()
                });

                // The repository must report one restored row per journal entry; any other count
                // aborts before events are raised.
                if (issuesRepository.Restore(restoreRequests) != journal.Count)
                {
                    throw new Exception("Failed to restore issues");
                }

                // Returns every requested issue, freshly read, with one update event each,
                // including issues skipped as not archived. Attachments and assignee names are not
                // populated here.
                var issues = issueIds.Select(x => issuesRepository.Get(x)).ToArray();
                foreach (var issue in issues) NotifyIssueUpdated(space, issue, initiatorContext);

                return issues;
            }
            catch (SQLiteException e)
            {
                Loggers.WebConsole.Error(e, "Failed to restore issues");
                throw;
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Forward issues to another board.
    /// </summary>
    /// <param name="space"></param>
    /// <param name="initiatorContext">Identity of the user who starts this operation.</param>
    /// <param name="issueIds">List of issue identities to forward.</param>
    /// <param name="targetBoardId">Destination board for forwarded issues.</param>
    /// <param name="token"></param>
    /// <returns>A list of IssueEntities affected by this operation.</returns>
    public async Task<IssueEntity[]> ForwardIssues(IServerSpace space, InitiatorContext initiatorContext,
        Guid[] issueIds,
        Guid targetBoardId, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            try
            {
                await _authorizationService.EnsurePermissionAsync(
                    initiatorContext,
                    new SpaceResource(space),
                    IssuesOperations.IssuesForward,
                    "You are not allowed to forward issues in this space",
                    token
                );

                var issuesRepository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
                var boardsRepository = _spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
                // Issues already on the target board are dropped from the journal, yet they are
                // still returned and announced below.
                var journal = await BuildIssueOpJournal(issuesRepository, boardsRepository, issueIds, targetBoardId,
                    false, token);
                var forwardRequests = journal.Select(t => new IssuesRepository.ForwardIssueRequest
                {
                    TargetBoardId = targetBoardId,
                    IssueId = t.Issue.Id,
                    Slug = t.NewSlug?.ToUpperInvariant()
                });

                // The repository must report one forwarded row per journal entry; any other count
                // aborts before events are raised.
                if (issuesRepository.Forward(forwardRequests) != journal.Count)
                {
                    throw new Exception("Failed to forward issues");
                }

                var issues = issueIds.Select(x => issuesRepository.Get(x)).ToArray();
                foreach (var issue in issues) NotifyIssueUpdated(space, issue, initiatorContext);

                return issues;
            }
            catch (SQLiteException e)
            {
                Loggers.WebConsole.Error(e, "Failed to forward issues to board {BoardId}", targetBoardId);
                throw;
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Loads the requested issues, keeps those the operation applies to and pairs each with the
    /// slug it should carry afterwards. Restore keeps only archived issues. Forward keeps issues
    /// not already on the target board and requires a target. Every id must be found, or a
    /// validation error is raised before any slug is worked out.
    /// </summary>
    private async Task<List<IssueOpJournalEntity>> BuildIssueOpJournal(IssuesRepository issuesRepository,
        BoardsRepository boardsRepository,
        Guid[] issueIds,
        Guid? targetBoardId, bool shouldRestore, CancellationToken token)
    {
        if (!shouldRestore && !targetBoardId.HasValue)
        {
            throw new DataValidationError("targetBoardId", "Destination board ID is required for issue transfer");
        }

        var issues = issuesRepository.GetIssues(issueIds);
        // Both a short result and null entries count as ids that were not found.
        if (issues.Count != issueIds.Length || issues.Any(x => x == null))
        {
            throw new DataValidationError("issueIds", "Some of the issues with specified IDs not found");
        }

        issues = shouldRestore
            ? issues.Where(x => x.SystemState is IssueSystemState.ArchivedState).ToList()
            : issues.Where(x => x.BoardId != targetBoardId).ToList();

        var journal = new List<IssueOpJournalEntity>();
        foreach (var issue in issues)
        {
            var newSlug = await CreateSlugIfNeeded(issue);

            journal.Add(new IssueOpJournalEntity { Issue = issue, NewSlug = newSlug });
        }

        return journal;

        // Chooses the board the issue will land on: the explicit target, or, when none is given,
        // the issue's current board. A missing board raises a validation error.
        async Task<string?> CreateSlugIfNeeded(IssueEntity issue)
        {
            var targetBoard = !targetBoardId.HasValue
                ? boardsRepository.Get(issue.BoardId) ??
                  throw new DataValidationError(nameof(targetBoardId),
                      "Issue's board not found, specify target board explicitly")
                : boardsRepository.Get(targetBoardId.Value) ??
                  throw new DataValidationError(nameof(targetBoardId), "Destination board not found");

            // Staying on the same board keeps the slug unchanged.
            if (targetBoard.Id == issue.BoardId)
                return issue.Slug;

            // generate new slug for the forwarded issue
            var newSlug = targetBoard.Code != null && issue.Slug != null
                ? $"{targetBoard.Code}.{issue.Slug}"
                : issue.Slug;

            var existingIssue = issuesRepository.GetBySlug(newSlug);
            // The candidate is kept when no issue holds it or this issue itself does, which is how
            // a target without a code keeps the old slug.
            if (existingIssue == null || existingIssue.Id == issue.Id)
                return newSlug;

            Loggers.WebConsole.Debug(
                "Generated slug {Slug} is not unique on the target board {BoardId}, generating a new one", newSlug,
                targetBoard.Id);

            // Otherwise the issue gets a new numbered slug on the target board, such as "OPS-5".
            return await CreateNewIssueSlug(targetBoard, issuesRepository, boardsRepository, token);
        }
    }

    /// <summary>
    /// Reads one issue by slug under the list permission and enriches it; an unknown slug returns
    /// null rather than throwing.
    /// </summary>
    public async Task<IssueEntity?> GetIssue(InitiatorContext initiatorContext, IServerSpace space, string slug,
        CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesList,
                "You are not allowed to list issues in this space",
                token
            );

            var issue = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space).GetBySlug(slug);
            if (issue != null)
            {
                issue.Attachments = await PopulateIssueAttachments(issue.Attachments, space, token);
                await PopulateAssignedToUsername(issue, token);
            }

            return issue;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// When the issue has an assignee, it is replaced with one carrying the user name if the user
    /// and its name are found. Otherwise a missing-or-invalid marker keeps the stored id.
    /// Unassigned issues are left as they are.
    /// </summary>
    private async Task PopulateAssignedToUsername(IssueEntity issue, CancellationToken token)
    {
        if (issue?.AssignedTo?.IsSome() ?? false)
        {
            var user = await _usersQueryService.TryFindUserAsync(issue.AssignedTo.Id);
            issue.AssignedTo = user is null || user.Value.UserName is null
                ? IssueAssignee.MissingOrInvalid(issue.AssignedTo.Id)
                : IssueAssignee.FullValid(issue.AssignedTo.Id, user.Value.UserName.AsString());
        }
    }

    /// <summary>
    /// Fills display fields on attachments in place and returns the same list; a null or empty list
    /// comes back as given. Within one call, results are cached by id, so repeated references to
    /// the same asset or task are looked up once. File and folder references are not touched.
    /// </summary>
    private Task<List<IssueAttachmentEntity>> PopulateIssueAttachments(List<IssueAttachmentEntity> issueAttachments,
        IServerSpace space, CancellationToken token)
    {
        if (issueAttachments == null || !issueAttachments.Any()) return Task.FromResult(issueAttachments);

        var catalogRepository = _spaceCatalogServicesOrchestrator.GetRepository(space);
        var tasksFeature = _tasksServicesOrchestrator.GetForSpace(space);
        var tasksCache = new Dictionary<object, string>();
        var assetsCache = new Dictionary<object, IssueAttachmentEntity.CatalogAssetReference>();
        foreach (var attachment in issueAttachments)
        {
            switch (attachment)
            {
                case IssueAttachmentEntity.CatalogAssetReference assetAttachment:
                    if (!assetsCache.TryGetValue(assetAttachment.Id, out var catalogAttachment))
                    {
                        // A catalog item that is not found leaves path, display name and result
                        // type null rather than failing the read.
                        var (catalogEntity, _) = catalogRepository.Get(assetAttachment.Id, CatalogRetrievalOptions.None);
                        catalogAttachment = new IssueAttachmentEntity.CatalogAssetReference
                        {
                            Id = assetAttachment.Id,
                            Path = catalogEntity?.FullPath,
                            DisplayName = catalogEntity?.DisplayName,
                            ResultType = catalogEntity?.Type
                        };
                        assetsCache.Add(assetAttachment.Id, catalogAttachment);
                    }

                    assetAttachment.DisplayName = catalogAttachment.DisplayName;
                    assetAttachment.Path = catalogAttachment.Path;
                    assetAttachment.ResultType = catalogAttachment.ResultType;
                    break;
                case IssueAttachmentEntity.ServerTaskReference taskAttachment:
                    if (!tasksCache.TryGetValue(taskAttachment.Id, out var taskName))
                    {
                        // The task name is reached through the space's tasks feature, its state
                        // data and the job lookup; if any step yields nothing, the display name is
                        // an empty string.
                        var job = tasksFeature
                            .OptionBind(x => x.FeatureState.GetData())
                            .OptionBind(x => x.ServerTasksRepository.SpaceTasks.GetJobById(taskAttachment.Id));
                        taskName = job.IsSome() ? job.Value.ProjectName : string.Empty;
                        tasksCache.Add(taskAttachment.Id, taskName);
                    }

                    taskAttachment.DisplayName = taskName;
                    break;
                case IssueAttachmentEntity.WebLinkReference webLinkReference:
                    // The link text is shown when present, otherwise the URL itself.
                    webLinkReference.DisplayName = string.IsNullOrWhiteSpace(webLinkReference.Text)
                        ? webLinkReference.Url
                        : webLinkReference.Text;
                    break;
            }
        }

        return Task.FromResult(issueAttachments);
    }

    /// <summary>
    /// Returns one page of a board's issues, filtered by the three system-state flags and paged by
    /// cursor in either direction. Each issue on the page is enriched before paging is settled.
    /// </summary>
    public async Task<ListIssueResult> GetIssuesForBoard(InitiatorContext initiatorContext, IServerSpace space,
        Guid boardId, Guid? sectionId, bool includeActive, bool includeArchived, bool includeSnoozed,
        CursorPaginationParams paginationParams, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesList,
                "You are not allowed to list issues in this space",
                token
            );

            var cursor = paginationParams.GetParsedCursor();
            var repository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            // Here we need to fetch one extra item to determine if there are more items to fetch
            var limit = paginationParams.Limit + 1;
            var issues = repository.GetIssuesForBoard(boardId, includeActive, includeArchived, includeSnoozed, cursor,
                limit);
            foreach (var issue in issues.Where<IssueEntity?>(issue => issue != null).Select(issue => issue!))
            {
                issue.Attachments = await PopulateIssueAttachments(issue.Attachments, space, token);
                await PopulateAssignedToUsername(issue, token);
            }

            var hasMore = issues.Count > paginationParams.Limit;
            // The extra item sits at the end when paging forward and at the front when paging
            // back. With Limit 10 and 11 rows, Next keeps rows 1 to 10 and Previous keeps rows 2
            // to 11.
            var issuesWithoutExtraItem = hasMore
                ? PaginationCursor.DirectionOrDefault(cursor) switch
                { // Remove the extra item from the result
                    CursorDirection.Next => issues.Take(paginationParams.Limit).ToList(),
                    CursorDirection.Previous => issues.Skip(1).Take(paginationParams.Limit).ToList(),
                    _ => throw new ArgumentOutOfRangeException("Direction", "Invalid pagination direction")
                }
                : issues;

            // The flag on the side the cursor came from is set by whether a cursor was given. The
            // flag in the direction of travel is set by whether the extra item was found.
            var hadCursor = cursor != null;
            return PaginationCursor.DirectionOrDefault(cursor) switch
            {
                CursorDirection.Next => new ListIssueResult
                {
                    Issues = issuesWithoutExtraItem,
                    HasNext = hasMore,
                    HasPrevious = hadCursor
                },
                CursorDirection.Previous => new ListIssueResult
                {
                    Issues = issuesWithoutExtraItem,
                    HasNext = hadCursor,
                    HasPrevious = hasMore
                },
                _ => throw new ArgumentOutOfRangeException("Direction", "Invalid pagination direction")
            };
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public async Task<int> GetIssuesCountForBoard(IServerSpace space, InitiatorContext initiatorContext, Guid boardId,
        Guid? issuesSectionId, GetIssueCountType countType, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await _authorizationService.EnsurePermissionAsync(
                initiatorContext,
                new SpaceResource(space),
                IssuesOperations.IssuesList,
                "You are not allowed to list issues in this space",
                token
            );
            // The flags become three booleans for the repository; a combined value such as Active
            // | Snoozed counts both kinds.
            var includeActive = countType.HasFlag(GetIssueCountType.Active);
            var includeArchived = countType.HasFlag(GetIssueCountType.Archived);
            var includeSnoozed = countType.HasFlag(GetIssueCountType.Snoozed);
            var repository = _spaceCatalogServicesOrchestrator.GetIssuesRepository(space);
            return repository.CountIssuesForBoard(boardId, includeActive, includeArchived, includeSnoozed);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Maps the target state's kind to the permission it needs: active needs restore, archived
    /// needs archive and snoozed needs snooze. Any other value, including null, is rejected before
    /// the permission check.
    /// </summary>
    private async Task EnsureCanChangeSystemState(IServerSpace space, InitiatorContext context, IssueSystemState targetState, CancellationToken token)
    {
        var operation = targetState switch
        {
            IssueSystemState.ActiveState => IssuesOperations.IssuesRestore,
            IssueSystemState.ArchivedState => IssuesOperations.IssuesArchive,
            IssueSystemState.SnoozedState => IssuesOperations.IssuesSnooze,
            _ => throw new DataValidationError("targetState", "Invalid system state")
        };
        
        await _authorizationService.EnsurePermissionAsync(
            context,
            new SpaceResource(space),
            operation,
            "You are not allowed to set issue state in this space",
            token
        );
    }

    private void NotifyIssueCreated(IServerSpace space, IssueEntity? result, InitiatorContext initiatorContext)
    {
        // Skipped when the read-back issue is null, so a write that cannot be read back raises no
        // created event.
        if (result is null) return;
        _eventBusPipe.EnqueueEvent(new IssueCreatedEvent(result, initiatorContext, space));
    }

    private void NotifyIssueUpdated(IServerSpace space, IssueEntity? result, InitiatorContext initiatorContext)
    {
        // Skipped for a null issue, for the same reason as the created event.
        if (result is null) return;
        _eventBusPipe.EnqueueEvent(new IssueUpdatedEvent(result, initiatorContext, space));
    }
    
    private void NotifyIssueDeleted(IServerSpace space, Guid issueId, InitiatorContext initiatorContext)
    {
        // Carries only the id of the deleted issue.
        _eventBusPipe.EnqueueEvent(new IssueDeletedEvent(issueId, initiatorContext, space));
    }

    private void NotifyIssueAssigned(IServerSpace space, IssueEntity result, IssueAssignee previousAssignee, InitiatorContext initiatorContext)
    {
        // Carries the previous assignee alongside the updated issue, so handlers see both sides of
        // the change.
        _eventBusPipe.EnqueueEvent(new IssueAssignedEvent(result, previousAssignee, initiatorContext, space));
    }

    /// <summary>
    /// Pairs an issue with the slug it will have after a restore or forward; NewSlug can be null
    /// only when the issue itself has no slug.
    /// </summary>
    private class IssueOpJournalEntity
    {
        public IssueEntity? Issue { get; set; }
        public string? NewSlug { get; set; }
    }
}
