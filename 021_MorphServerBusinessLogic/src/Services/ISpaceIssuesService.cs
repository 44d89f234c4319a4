using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// The issues raised on a space's boards, with the space's issue settings.
/// </summary>
public interface ISpaceIssuesService
{
    Task<IssueEntity?> CreateIssue(IServerSpace space, CreateIssueRequest createIssueRequest, CancellationToken token);

    Task<IssueEntity[]> SetSystemState(IServerSpace space, SetIssueSystemStateRequest setStateRequest, CancellationToken token);

    Task<IssueSpaceSettingsEntity> GetSettings(IServerSpace space, InitiatorContext initiatorContext, CancellationToken token);

    Task<IssueSpaceSettingsEntity> SetSettings(IServerSpace space, InitiatorContext initiatorContext, IssueSpaceSettingsEntity settings, CancellationToken token);

    Task<bool> DeleteIssue(IServerSpace space, InitiatorContext initiatorContext, Guid issueId, CancellationToken token);

    Task<SearchIssueResult> SearchIssuesForBoard(IServerSpace space, InitiatorContext initiatorContext, SearchIssueQuery query, CancellationToken token);

    Task<IssueEntity?> UpdateIssue(IServerSpace space, UpdateIssueRequest updateIssueRequest, CancellationToken token);

    Task<IssueEntity?> GetIssue(InitiatorContext initiatorContext, IServerSpace space, string slug, CancellationToken token);

    Task<ListIssueResult> GetIssuesForBoard(InitiatorContext initiatorContext, IServerSpace space, Guid boardId, Guid? sectionId, bool includeActive, bool includeArchived, bool includeSnoozed, CursorPaginationParams paginationParams, CancellationToken token);

    Task<int> GetIssuesCountForBoard(IServerSpace space, InitiatorContext initiatorContext, Guid boardId, Guid? issuesSectionId, GetIssueCountType countType, CancellationToken token);

    Task<IssueEntity[]> SetSystemStateBySlug(IServerSpace space, string issueSlug, IssueSystemState issueSystemState, InitiatorContext initiatorContext, CancellationToken token);

    /// <summary>
    /// Applies the state changes that are due by the given time.
    /// </summary>
    Task ExecuteStateTransitions(IServerSpace space, DateTime till, CancellationToken token);

    Task<IssueEntity[]> RestoreIssues(IServerSpace space, InitiatorContext initiatorContext, Guid[] issueIds, Guid? targetBoardId, CancellationToken token);

    Task<IssueEntity[]> ForwardIssues(IServerSpace space, InitiatorContext initiatorContext, Guid[] issueIds, Guid targetBoardId, CancellationToken token);
}
