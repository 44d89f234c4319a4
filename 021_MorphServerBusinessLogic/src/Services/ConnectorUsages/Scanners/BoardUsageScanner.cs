/*
 * Finds where a connector is used on boards by walking every board in a space, then each board's
 * sections, then the references each section yields, and recording a BoardUsage for every section
 * in which any reference matches. References are catalog item ids, a file manager section's
 * connector name, and catalog assets or server tasks attached to the board's issues. Catalog items
 * match by their own connector references or, failing that, through the project scanner on their
 * project path; server tasks match only through the project scanner. Lookups and match results are
 * cached per id for the length of one ScanAsync call, so an id seen on several sections or boards
 * is resolved once. Boards and issues are read from their repositories in pages of 200.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.FileManager;
using Morph.Server.BusinessLogic.Boards.Issues;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.Repository;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Boards.Tableau;
using Morph.Server.BusinessLogic.Boards.SpeedDial;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model.Pagination;
using Morph.Server.FSLogic.Models;
using ISpaceTasksService = Morph.Server.FSLogic.Interfaces.ISpaceTasksService;
using System.Runtime.CompilerServices;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

/// <summary>
/// Scans board sections for references to a connector. A single board instance expands to one <see cref="BoardUsage"/> per matching section occurrence.
/// </summary>
public sealed class BoardUsageScanner
{
    /// <summary>
    /// Set only in the constructor; the orchestrator supplies the per-space repositories and the
    /// tasks service is used only by ServerTaskMatches.
    /// </summary>
    private ISpaceCatalogServicesOrchestrator spaceCatalogServicesOrchestrator;
    private ISpaceTasksService spaceTasksService;

    /// <summary>
    /// Initializes a new instance of the <see cref="BoardUsageScanner"/> class.
    /// </summary>
    /// <param name="orchestrator">Space catalog service orchestrator for boards and catalog access.</param>
    /// <param name="tasksService">Tasks service for task lookups.</param>
    public BoardUsageScanner(ISpaceCatalogServicesOrchestrator orchestrator, ISpaceTasksService tasksService)
    {
        this.spaceCatalogServicesOrchestrator = orchestrator;
        this.spaceTasksService = tasksService;
    }

    /// <summary>
    /// Scans every board in the space and returns one <see cref="BoardUsage"/> per matching section occurrence.
    /// </summary>
    /// <param name="space">Server space to scan.</param>
    /// <param name="connectorName">Connector name to match.</param>
    /// <param name="projectScanner">Project scanner used for nested-reference checks.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Read-only list of board usages.</returns>
    public async Task<IReadOnlyList<BoardUsage>> ScanAsync(
        IServerSpace space,
        string connectorName,
        ProjectConnectorScanner projectScanner,
        CancellationToken cancellationToken)
    {
        var boardsRepository = this.spaceCatalogServicesOrchestrator.GetBoardsRepository(space);
        var catalogRepository = this.spaceCatalogServicesOrchestrator.GetRepository(space);
        var issuesRepository = this.spaceCatalogServicesOrchestrator.GetIssuesRepository(space);

        // If any one of the three repositories is missing, no board is scanned and an empty list
        // is returned rather than a partial result.
        if (boardsRepository == null || catalogRepository == null || issuesRepository == null)
        {
            return Array.Empty<BoardUsage>();
        }

        // These caches live only for this call, which has a single connector name, so keying match
        // results by id alone is enough. catalogCache can hold null for an id whose lookup threw,
        // so that lookup is not retried.
        var catalogCache = new Dictionary<Guid, CatalogEntity>();
        var catalogMatchCache = new Dictionary<Guid, bool>();
        var taskMatchCache = new Dictionary<Guid, bool>();
        var result = new System.Collections.Generic.List<BoardUsage>();

        await foreach (var board in EnumerateBoards(boardsRepository).WithPeriodicYield().WithCancellation(cancellationToken))
        {
            if (board.Sections == null)
            {
                continue;
            }

            await foreach (var section in board.Sections.WithPeriodicYield().WithCancellation(cancellationToken))
            {
                var matched = false;

                await foreach (var sectionReference in EnumerateReferences(section, board.Id, issuesRepository, cancellationToken))
                {
                    // The check runs when the next reference is pulled, so one extra reference is
                    // produced after a match before the loop stops. Without the break, a later
                    // non-matching reference would overwrite matched with false.
                    if (matched)
                    {
                        break;
                    }

                    switch (sectionReference)
                    {
                        // Empty ids fall through to the default branch and never count as a match.
                        case CatalogItemRef(var itemId) when itemId != Guid.Empty:
                            matched = await CatalogItemMatches(itemId, space, connectorName, catalogRepository, projectScanner, catalogMatchCache, catalogCache, cancellationToken);
                            break;
                        // Plain string equality, so the comparison is case-sensitive.
                        case FileManagerSectionRef(var configuredConnectorName):
                            matched = configuredConnectorName == connectorName;
                            break;
                        case ServerTaskRef(var taskId) when taskId != Guid.Empty:
                            matched = await ServerTaskMatches(taskId, space, projectScanner, taskMatchCache, cancellationToken);
                            break;
                        default:
                            matched = false;
                            break;
                    }
                }

                // One entry per matching section, so a board with two matching sections appears
                // twice in the result.
                if (matched)
                {
                    result.Add(new BoardUsage(board.Code, board.DisplayName, section.DisplayName));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Offset paging that stops on an empty page or a short one. For example, 450 boards are read
    /// as pages of 200, 200 and 50, and the short third page ends the loop without a fourth call;
    /// with exactly 400 boards, a fourth call returns an empty page.
    /// </summary>
    private static IEnumerable<BoardEntity> EnumerateBoards(BoardsRepository boardsRepository)
    {
        const int pageSize = 200;
        var offset = 0;

        while (true)
        {
            var page = boardsRepository.List(offset, pageSize);
            if (page.Count == 0)
            {
                yield break;
            }

            foreach (var board in page)
            {
                yield return board;
            }

            if (page.Count < pageSize)
            {
                yield break;
            }

            offset += page.Count;
        }
    }

    /// <summary>
    /// Checks the match cache first, then the entity cache, then the repository; a direct connector
    /// match is tried before the more expensive project scan. False results are cached as well as
    /// true ones.
    /// </summary>
    private static async Task<bool> CatalogItemMatches(
        Guid catalogItemId,
        IServerSpace space,
        string connectorName,
        CatalogRepository catalogRepository,
        ProjectConnectorScanner projectScanner,
        Dictionary<Guid, bool> matchCache,
        Dictionary<Guid, CatalogEntity> entityCache,
        CancellationToken cancellationToken)
    {
        if (matchCache.TryGetValue(catalogItemId, out var cached))
        {
            return cached;
        }

        if (!entityCache.TryGetValue(catalogItemId, out var catalogEntity))
        {
            try
            {
                // Only the first element of the returned tuple is used. Any exception is
                // swallowed, and the id is then cached as null and treated as a non-match.
                catalogEntity = catalogRepository.Get(catalogItemId, CatalogRetrievalOptions.None).Item1;
            }
            catch
            {
                catalogEntity = null;
            }

            entityCache[catalogItemId] = catalogEntity;
        }

        bool matched = false;

        if (catalogEntity != null)
        {
            matched = CatalogConnectorReferences.MatchesConnector(catalogEntity, connectorName);
            // The project scan runs only when the direct check fails and the entity has a
            // non-blank project path.
            if (!matched && !string.IsNullOrWhiteSpace(catalogEntity.ProjectPath))
            {
                matched = await projectScanner.ScanAsync(space, catalogEntity.ProjectPath, cancellationToken);
            }
        }

        matchCache[catalogItemId] = matched;
        return matched;
    }

    /// <summary>
    /// Unlike catalog items, a task has no direct connector check here; it matches only if the
    /// project scanner reports a match for its project path. A missing task is cached as false.
    /// </summary>
    private async Task<bool> ServerTaskMatches(
        Guid taskId,
        IServerSpace space,
        ProjectConnectorScanner projectScanner,
        Dictionary<Guid, bool> matchCache,
        CancellationToken cancellationToken)
    {
        if (matchCache.TryGetValue(taskId, out var cached))
        {
            return cached;
        }

        var task = this.spaceTasksService.GetSpaceTaskOption(space, taskId);
        var matched = false;

        if (OptionExt.IsSome(task) && !string.IsNullOrWhiteSpace(task.Value.ProjectPath))
        {
            matched = await projectScanner.ScanAsync(space, task.Value.ProjectPath, cancellationToken);
        }

        matchCache[taskId] = matched;
        return matched;
    }

    /// <summary>
    /// Yields the references for one section in two phases. First come the references specific to
    /// the section's type; the type checks are exclusive, so at most one branch runs. Then come the
    /// catalog ids of its items, which are read for every section type.
    /// </summary>
    private async IAsyncEnumerable<SectionRef> EnumerateReferences(
        BoardSection section,
        Guid boardId,
        IssuesRepository issuesRepository,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        if (section is TableSection tableSection)
        {
            if (tableSection.CatalogItemId is { } tableCatalogId)
            {
                yield return new CatalogItemRef(tableCatalogId);
            }
        }
        else if (section is ChartsSection chartsSection)
        {
            if (chartsSection.CatalogItemId is { } chartsCatalogId)
            {
                yield return new CatalogItemRef(chartsCatalogId);
            }
        }
        else if (section is TableauSection tableauSection)
        {
            if (tableauSection.CatalogItemId is { } tableauCatalogId)
            {
                yield return new CatalogItemRef(tableauCatalogId);
            }
        }
        else if (section is FileManagerSection fileManagerSection)
        {
            // Yielded even when the connector name is null, so ScanAsync still compares it.
            yield return new FileManagerSectionRef(fileManagerSection.ConnectorName);
        }
        else if (section is IssuesSection)
        {
            // Issues are looked up by board id, not by section, so every issues section on the
            // same board re-reads and yields the same issue references.
            await foreach (var issueReference in IssuesSectionRefs(boardId, issuesRepository, cancellationToken))
            {
                yield return issueReference;
            }
        }

        // Reached after the type-specific references, so a table section with items yields its own
        // catalog id first and then the ids of its items.
        if (section.Items == null)
        {
            yield break;
        }

        await foreach (var item in section.Items.WithPeriodicYield().WithCancellation(cancellationToken))
        {
            switch (item)
            {
                // Items without a catalog id, and item types not listed here, yield nothing. Empty
                // ids are not filtered at this point; the guard in ScanAsync skips them.
                case MetricSectionItem { CatalogItemId: { } metricCatalogId }:
                    yield return new CatalogItemRef(metricCatalogId);
                    break;
                case StateSectionItem { CatalogItemId: { } stateCatalogId }:
                    yield return new CatalogItemRef(stateCatalogId);
                    break;
                case SpeedDialCatalogItem { CatalogItemId: { } speedDialCatalogId }:
                    yield return new CatalogItemRef(speedDialCatalogId);
                    break;
            }
        }
    }

    private async IAsyncEnumerable<SectionRef> IssuesSectionRefs(
        Guid boardId,
        IssuesRepository issuesRepository,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Issues without attachments are skipped. Among the attachments, only catalog asset and
        // server task references with non-empty ids become references.
        await foreach (var issue in EnumerateIssues(boardId, issuesRepository).WithPeriodicYield().WithCancellation(cancellationToken))
        {
            if (issue.Attachments == null)
            {
                continue;
            }

            await foreach (var attachment in issue.Attachments.WithPeriodicYield().WithCancellation(cancellationToken))
            {
                switch (attachment)
                {
                    case IssueAttachmentEntity.CatalogAssetReference { Id: var catalogId } when catalogId != Guid.Empty:
                        yield return new CatalogItemRef(catalogId);
                        break;
                    case IssueAttachmentEntity.ServerTaskReference { Id: var taskId } when taskId != Guid.Empty:
                        yield return new ServerTaskRef(taskId);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Keyset paging: the cursor for the next page is built from the creation time and id of the
    /// last issue on the current page.
    /// </summary>
    private IEnumerable<IssueEntity> EnumerateIssues(Guid boardId, IssuesRepository issuesRepository)
    {
        const int pageSize = 200;
        PaginationCursor? cursor = null;

        while (true)
        {
            var page = issuesRepository.GetIssuesForBoard(boardId, true, true, true, cursor, pageSize);
            if (page.Count == 0)
            {
                yield break;
            }

            foreach (var issue in page)
            {
                yield return issue;
            }

            // A short page means nothing is left. A full page of 200 leads to another request,
            // which may come back empty.
            if (page.Count < pageSize)
            {
                yield break;
            }

            var last = page[^1];
            // Without a creation time no cursor can be built, so paging stops here and any later
            // issues are not read.
            if (last.CreatedUTC == null)
            {
                yield break;
            }

            cursor = PaginationCursor.FromDateIdKeys(last.CreatedUTC.Value, last.Id, CursorDirection.Next);
        }
    }

    /// <summary>
    /// The closed set of reference kinds that the switch in ScanAsync dispatches on; any other kind
    /// would fall to its default branch and never match.
    /// </summary>
    private abstract record SectionRef;

    private sealed record CatalogItemRef(Guid Id) : SectionRef;

    private sealed record FileManagerSectionRef(string ConnectorName) : SectionRef;

    private sealed record ServerTaskRef(Guid Id) : SectionRef;
}
