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
}

