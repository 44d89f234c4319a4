using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.Client;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// The web tasks of one space linked to its web space: read from the web tasks table of the configurations
    /// store (through its web tasks repository) and kept as a collection of aggregates, each with its sync state
    /// and the other web tasks of the same project. The last sync a web task records gives its sync state; a sync
    /// error remembered for it replaces that state until its next successful sync.
    /// </summary>
    public sealed class WebTasksService : IWebTasksService
    {
        private readonly IConfigurationsDbContext _configurationsDbContext;
        private readonly ConcurrentDictionary<WebTaskId, GatewayWebSyncError> _syncErrors = new ConcurrentDictionary<WebTaskId, GatewayWebSyncError>();
        private volatile WebTasksCollection _webTasksCollection = new WebTasksCollection(Array.Empty<WebTaskAggregated>());

        public WebTasksService(IConfigurationsDbContext configurationsDbContext, WebSpaceActiveLink webSpaceActiveLink)
        {
            _configurationsDbContext = configurationsDbContext;
            WebSpaceActiveLink = webSpaceActiveLink;
        }

        public WebSpaceActiveLink WebSpaceActiveLink { get; }

        public Task InitAsync(CancellationToken cancellationToken) => ReloadAsync(cancellationToken);

        public Task<WebTasksCollection> ReloadAsync(CancellationToken cancellationToken)
        {
            WebTaskEntity[] webTasks;
            using (var scope = _configurationsDbContext.CreateScope())
            {
                webTasks = scope.WebTasksRepository.GetAllByWebSpaceId(WebSpaceActiveLink.webSpaceEntity.WebSpaceId);
            }

            _webTasksCollection = new WebTasksCollection(webTasks.Select(webTask => Aggregate(webTask, webTasks)).ToArray());
            return Task.FromResult(_webTasksCollection);
        }

        /// <summary>The metrics of a web task are kept on the gateway; the collection is read again.</summary>
        public Task<WebTasksCollection> RefreshMetricsAsync(InitiatorContext initiatorContext, CancellationToken cancellationToken) => ReloadAsync(cancellationToken);

        public Task<WebTasksCollection> GetWebTasksCollectionAsync(CancellationToken cancellationToken) => Task.FromResult(_webTasksCollection);

        public Task<WebTaskAggregated[]> GetAllAsync(CancellationToken cancellationToken) => Task.FromResult(_webTasksCollection.webTaskAggregated);

        public Task<FSharpOption<WebTaskAggregated>> TryGetByIdAsync(WebTaskId webTaskId, CancellationToken cancellationToken) =>
            Task.FromResult(ToOption(_webTasksCollection.webTaskAggregated.FirstOrDefault(webTask => webTask.WebTask.WebTaskId.Equals(webTaskId))));

        public Task<FSharpOption<WebTaskAggregated>> TryGetByFqnAsync(GatewayWebTaskFqn gatewayWebTaskFqn, CancellationToken cancellationToken) =>
            Task.FromResult(ToOption(_webTasksCollection.webTaskAggregated.FirstOrDefault(webTask =>
                webTask.webTaskFqn != null && webTask.webTaskFqn.Value.Equals(gatewayWebTaskFqn))));

        /// <summary>The orphans are the gateway web tasks of the web space that no local web task is synced to: they are read from the gateway.</summary>
        public Task<GatewayWebTask[]> GetAllOrphanWebTasksAsync(CancellationToken cancellationToken) =>
            Task.FromException<GatewayWebTask[]>(new WebHookGatewayNotConfiguredException());

        public WebTaskAggregated[] WebTasksByProjectFile(string absoluteProjectPath, FSharpOption<WebTaskId> except) =>
            _webTasksCollection.webTaskAggregated
                .Where(webTask => IsProject(webTask.WebTask, absoluteProjectPath)
                                  && (except == null || !webTask.WebTask.WebTaskId.Equals(except.Value)))
                .ToArray();

        public async Task RememberSyncSuccessAsync(WebTaskId webTaskId, SyncDetails syncDetails)
        {
            using (var scope = _configurationsDbContext.CreateScope())
            {
                scope.WebTasksRepository.UpdateSyncStatus(new UpdateWebTaskSyncDbRequest(WebSpaceActiveLink.webSpaceEntity.WebSpaceId, webTaskId, syncDetails));
                await scope.CommitAsync().ConfigureAwait(false);
            }

            _syncErrors.TryRemove(webTaskId, out _);
            await ReloadAsync(CancellationToken.None).ConfigureAwait(false);
        }

        public Task RememberSyncErrorAsync(WebTaskId webTaskId, GatewayWebSyncError syncErrors)
        {
            _syncErrors[webTaskId] = syncErrors;
            var webTasks = _webTasksCollection.webTaskAggregated.Select(webTask => webTask.WebTask).ToArray();
            _webTasksCollection = new WebTasksCollection(webTasks.Select(webTask => Aggregate(webTask, webTasks)).ToArray());
            return Task.CompletedTask;
        }

        private WebTaskAggregated Aggregate(WebTaskEntity webTask, WebTaskEntity[] webTasks)
        {
            var gatewayWebTaskId = (webTask.SyncDetails as WebTaskSyncDetails)?.GatewayWebTaskId;
            var webSpaceFqn = WebSpaceActiveLink.GatewayWebSpace.gatewayWebSpaceFqn;
            var webTaskFqn = string.IsNullOrEmpty(gatewayWebTaskId)
                ? FSharpOption<GatewayWebTaskFqn>.None
                : FSharpOption<GatewayWebTaskFqn>.Some(new GatewayWebTaskFqn(webSpaceFqn.tenantId, webSpaceFqn.externalWebSpaceId, gatewayWebTaskId));

            WebTaskSyncState syncState;
            if (_syncErrors.TryGetValue(webTask.WebTaskId, out var syncError))
            {
                syncState = WebTaskSyncState.NewGatewayRetrievalError(syncError);
            }
            else if (webTaskFqn == null)
            {
                syncState = WebTaskSyncState.NotPublished;
            }
            else if (webTask.SyncDetails.SyncDate != null)
            {
                syncState = WebTaskSyncState.NewSynchronized(webTask.SyncDetails.SyncDate.Value);
            }
            else
            {
                syncState = WebTaskSyncState.OutOfSync;
            }

            return new WebTaskAggregated
            {
                webTaskSyncState = syncState,
                webTaskMetrics = FSharpOption<GatewayWebTaskMetricsValue>.None,
                webTaskFqn = webTaskFqn,
                webTaskCrossLinks = new WebTaskCrossLinks
                {
                    webTaskId = webTask.WebTaskId,
                    sameProject = webTasks.Where(other => !other.WebTaskId.Equals(webTask.WebTaskId)
                                                          && OptionModule.IsSome(webTask.Project.ProjectPath)
                                                          && IsProject(other, webTask.Project.ProjectPath.Value)).ToArray()
                },
                webTask = webTask,
                publicUrl = FSharpOption<string>.None
            };
        }

        private static bool IsProject(WebTaskEntity webTask, string absoluteProjectPath) =>
            OptionModule.IsSome(webTask.Project.ProjectPath) && string.Equals(webTask.Project.ProjectPath.Value, absoluteProjectPath, StringComparison.Ordinal);

        private static FSharpOption<WebTaskAggregated> ToOption(WebTaskAggregated webTask) =>
            webTask == null ? FSharpOption<WebTaskAggregated>.None : FSharpOption<WebTaskAggregated>.Some(webTask);
    }

    /// <summary>Makes the web tasks service of a space over the configurations store.</summary>
    public sealed class WebTasksServiceFactory : IWebTasksServiceFactory
    {
        private readonly IConfigurationsDbContext _configurationsDbContext;

        public WebTasksServiceFactory(IConfigurationsDbContext configurationsDbContext)
        {
            _configurationsDbContext = configurationsDbContext;
        }

        public IWebTasksService CreateNew(WebSpaceActiveLink webSpaceActiveLink) => new WebTasksService(_configurationsDbContext, webSpaceActiveLink);
    }
}
