/*
 * Walks the whole catalog tree of a space to find assets that use a connector. An asset counts if
 * it references the connector directly or if its project does, as judged by the project scanner.
 * Traversal is depth-first with an explicit stack of parent ids, starting from the root (null),
 * and each level is read from the repository in pages.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;
namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;
public sealed class CatalogUsageScanner
{
    private readonly ISpaceCatalogServicesOrchestrator _orchestrator;

    public CatalogUsageScanner(ISpaceCatalogServicesOrchestrator orchestrator)
    {
        _orchestrator = orchestrator;
    }

    public async Task<IReadOnlyList<CatalogAssetUsage>> ScanAsync(
        IServerSpace space,
        string connectorName,
        ProjectConnectorScanner projectScanner,
        CancellationToken cancellationToken)
    {
        var repository = _orchestrator.GetRepository(space);
        // A space without a catalog repository has no catalog usages.
        if (repository == null)
            return System.Array.Empty<CatalogAssetUsage>();

        var result = new System.Collections.Generic.List<CatalogAssetUsage>();
        var pending = new System.Collections.Generic.Stack<System.Guid?>();
        pending.Push(null);
        var lastYield = System.Environment.TickCount64;

        while (pending.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var now = System.Environment.TickCount64;
            // Measures time with TickCount64 and yields the thread periodically during long walks,
            // so a large catalog does not hold the thread between awaits.
            if (now - lastYield >= AsyncEnumerableExtensions.DefaultYieldInterval.Milliseconds)
            {
                lastYield = now;
                await Task.Yield();
            }
            var parentId = pending.Pop();
            await foreach (var entity in EnumerateCatalogEntities(repository, parentId).WithPeriodicYield().WithCancellation(cancellationToken))
            {
                // Directories are queued for later traversal and are never reported as usages
                // themselves.
                if (entity.Type == CatalogEntityType.Directory)
                {
                    pending.Push(entity.Id);
                    continue;
                }

                var matchesDirect = CatalogConnectorReferences.MatchesConnector(entity, connectorName);
                // The && chain skips the project scan when a direct match is already found or the
                // entity has no project path.
                var matchesProject = !matchesDirect
                    && !string.IsNullOrWhiteSpace(entity.ProjectPath)
                    && await projectScanner.ScanAsync(space, entity.ProjectPath!, cancellationToken);

                if (matchesDirect || matchesProject)
                    result.Add(new CatalogAssetUsage(entity.Id, entity.DisplayName));
            }
        }

        return result;
    }

    /// <summary>
    /// Reads children of one parent in pages of 200 until a page comes back empty or the offset
    /// reaches the reported total. For example, a total of 450 reads 200, 200 and 50 items and
    /// stops at offset 450.
    /// </summary>
    private static IEnumerable<CatalogEntity> EnumerateCatalogEntities(
        CatalogRepository repository,
        System.Guid? parentId)
    {
        var offset = 0;
        while (true)
        {
            var (page, totalCount) = repository.List(parentId, offset, 200);
            if (page.Count == 0)
                break;

            foreach (var entity in page)
                yield return entity;

            offset += page.Count;
            if (offset >= totalCount)
                break;
        }
    }
}
