/*
 * Serves aggregated web tasks. It lists them, looks them up by id or gateway fully qualified name,
 * lists orphan gateway tasks, and initializes, reloads and refreshes metrics for a web tasks
 * collection. It also records each task's sync outcome.
 */
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Microsoft.FSharp.Core;
using Morph.Engine;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IWebTasksService
{
    Task<WebTaskAggregated[]> GetAllAsync(CancellationToken cancellationToken);
    Task<FSharpOption<WebTaskAggregated>> TryGetByIdAsync(WebTaskId webTaskId, CancellationToken cancellationToken);
    Task<FSharpOption<WebTaskAggregated>> TryGetByFqnAsync(GatewayWebTaskFqn gatewayWebTaskFqn, CancellationToken cancellationToken);
    Task<GatewayWebTask[]> GetAllOrphanWebTasksAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Synchronous, unlike the other lookups; it takes an absolute project path and an optional web
    /// task id to leave out of the result.
    /// </summary>
    WebTaskAggregated[] WebTasksByProjectFile(string absoluteProjectPath, FSharpOption<WebTaskId> except);
    Task<WebTasksCollection> ReloadAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The only collection refresh that takes an initiator context.
    /// </summary>
    Task<WebTasksCollection> RefreshMetricsAsync(InitiatorContext initiatorContext, CancellationToken cancellationToken);
    Task<WebTasksCollection> GetWebTasksCollectionAsync(CancellationToken cancellationToken);
    Task InitAsync(CancellationToken cancellationToken);
    WebSpaceActiveLink WebSpaceActiveLink { get; }
    /// <summary>
    /// Success and error are recorded through separate calls, both keyed by web task id.
    /// </summary>
    Task RememberSyncSuccessAsync(WebTaskId webTaskId, SyncDetails syncDetails);

    Task RememberSyncErrorAsync(WebTaskId webTaskId, GatewayWebSyncError syncErrors);
}
