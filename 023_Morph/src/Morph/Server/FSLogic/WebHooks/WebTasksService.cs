using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// The web tasks of one space linked to its web space: read from the web tasks table of the configurations
    /// store (through its web tasks repository) and kept as a collection of aggregates, each with its sync state
    /// and the other web tasks of the same project. The sync state is the web task state evaluator's, over the web
    /// tasks of the web space on the gateway (read on each reload; the gateway web tasks no local one is synced to
    /// are the orphans); a sync error remembered for a web task replaces its state until its next successful sync.
    /// </summary>
    public sealed class WebTasksService : IWebTasksService
    {
        private readonly IConfigurationsDbContext _configurationsDbContext;
        private readonly ConcurrentDictionary<WebTaskId, GatewayWebSyncError> _syncErrors = new ConcurrentDictionary<WebTaskId, GatewayWebSyncError>();
        private readonly GatewayWebTasksReader _gatewayWebTasksReader;
        private volatile WebTasksCollection _webTasksCollection = new WebTasksCollection(Array.Empty<WebTaskAggregated>());
        private WebTaskStateEvaluator _stateEvaluator;

        public WebTasksService(IConfigurationsDbContext configurationsDbContext, IWebHookApiClientFactory webHookApiClientFactory, WebSpaceActiveLink webSpaceActiveLink)
        {
            _configurationsDbContext = configurationsDbContext;
            _gatewayWebTasksReader = new GatewayWebTasksReader(webHookApiClientFactory);
            WebSpaceActiveLink = webSpaceActiveLink;
        }

        public WebSpaceActiveLink WebSpaceActiveLink { get; }

        public Task InitAsync(CancellationToken cancellationToken) => ReloadAsync(cancellationToken);

        public async Task<WebTasksCollection> ReloadAsync(CancellationToken cancellationToken)
        {
            WebTaskEntity[] webTasks;
            using (var scope = _configurationsDbContext.CreateScope())
            {
                webTasks = scope.WebTasksRepository.GetAllByWebSpaceId(WebSpaceActiveLink.webSpaceEntity.WebSpaceId);
            }

            var gatewayWebTasks = await _gatewayWebTasksReader.ReadAsync(WebSpaceActiveLink, cancellationToken).ConfigureAwait(false);
            _stateEvaluator = new WebTaskStateEvaluator(gatewayWebTasks,
                new HashSet<string>(gatewayWebTasks.IsOk ? gatewayWebTasks.ResultValue.Keys : Array.Empty<string>()));
            _webTasksCollection = new WebTasksCollection(webTasks.Select(webTask => Aggregate(webTask, webTasks)).ToArray());
            return _webTasksCollection;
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

        /// <summary>The gateway web tasks of the web space that no local web task is synced to (none when the gateway read failed).</summary>
        public Task<GatewayWebTask[]> GetAllOrphanWebTasksAsync(CancellationToken cancellationToken) =>
            Task.FromResult(_stateEvaluator?.GetOrphanGatewayWebTasks() ?? Array.Empty<GatewayWebTask>());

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
            _webTasksCollection = new WebTasksCollection(_webTasksCollection.webTaskAggregated
                .Select(webTask => webTask.WebTask.WebTaskId.Equals(webTaskId) ? WithState(webTask, WebTaskSyncState.NewGatewayRetrievalError(syncErrors)) : webTask)
                .ToArray());
            return Task.CompletedTask;
        }

        private WebTaskAggregated Aggregate(WebTaskEntity webTask, WebTaskEntity[] webTasks)
        {
            var gatewayWebTaskId = (webTask.SyncDetails as WebTaskSyncDetails)?.GatewayWebTaskId;
            var webSpaceFqn = WebSpaceActiveLink.GatewayWebSpace.gatewayWebSpaceFqn;
            var webTaskFqn = string.IsNullOrEmpty(gatewayWebTaskId)
                ? FSharpOption<GatewayWebTaskFqn>.None
                : FSharpOption<GatewayWebTaskFqn>.Some(new GatewayWebTaskFqn(webSpaceFqn.tenantId, webSpaceFqn.externalWebSpaceId, gatewayWebTaskId));

            var syncState = _syncErrors.TryGetValue(webTask.WebTaskId, out var syncError)
                ? WebTaskSyncState.NewGatewayRetrievalError(syncError)
                : _stateEvaluator.Evaluate(webTask, FSharpOption<DateTime>.None);
            var gatewayWebTask = webTaskFqn == null ? null : _stateEvaluator.TryGetGatewayWebTask(webTaskFqn.Value);

            return new WebTaskAggregated
            {
                webTaskSyncState = syncState,
                webTaskMetrics = gatewayWebTask == null || gatewayWebTask.Value.metrics == null ? FSharpOption<GatewayWebTaskMetricsValue>.None : FSharpOption<GatewayWebTaskMetricsValue>.Some(gatewayWebTask.Value.metrics),
                webTaskFqn = webTaskFqn,
                webTaskCrossLinks = new WebTaskCrossLinks
                {
                    webTaskId = webTask.WebTaskId,
                    sameProject = webTasks.Where(other => !other.WebTaskId.Equals(webTask.WebTaskId)
                                                          && OptionModule.IsSome(webTask.Project.ProjectPath)
                                                          && IsProject(other, webTask.Project.ProjectPath.Value)).ToArray()
                },
                webTask = webTask,
                publicUrl = gatewayWebTask == null ? FSharpOption<string>.None : FSharpOption<string>.Some(gatewayWebTask.Value.publicUrl)
            };
        }

        private static WebTaskAggregated WithState(WebTaskAggregated webTask, WebTaskSyncState syncState) => new WebTaskAggregated
        {
            webTaskSyncState = syncState,
            webTaskMetrics = webTask.webTaskMetrics,
            webTaskFqn = webTask.webTaskFqn,
            webTaskCrossLinks = webTask.webTaskCrossLinks,
            webTask = webTask.webTask,
            publicUrl = webTask.publicUrl
        };

        /// <summary>The web tasks of the linked web space on the gateway, keyed by their gateway id; a failed read is its sync error.</summary>
        private sealed class GatewayWebTasksReader : Executors.SyncClientBase
        {
            private readonly IWebHookApiClientFactory _webHookApiClientFactory;

            internal GatewayWebTasksReader(IWebHookApiClientFactory webHookApiClientFactory)
            {
                _webHookApiClientFactory = webHookApiClientFactory;
            }

            internal async Task<FSharpResult<IDictionary<string, GatewayWebTask>, GatewayWebSyncError>> ReadAsync(WebSpaceActiveLink link, CancellationToken cancellationToken)
            {
                var webSpaceFqn = link.GatewayWebSpace.gatewayWebSpaceFqn;
                try
                {
                    var webTasks = await _webHookApiClientFactory.BuildWebTasksApiClient(link.tenantId).GetAll(webSpaceFqn.externalWebSpaceId, cancellationToken).ConfigureAwait(false);
                    IDictionary<string, GatewayWebTask> byId = webTasks.Select(dto => GatewayWebTaskDtoMapper.ToModelFromWebTaskDto(webSpaceFqn, dto))
                        .ToDictionary(webTask => webTask.gatewayWebTaskFqn.externalWebTaskId);
                    return FSharpResult<IDictionary<string, GatewayWebTask>, GatewayWebSyncError>.NewOk(byId);
                }
                catch (Exception ex)
                {
                    return FSharpResult<IDictionary<string, GatewayWebTask>, GatewayWebSyncError>.NewError(
                        TranslateApiSyncError2(ex, App.Connectors.WebSpaceSyncFlows.ValidationErrorMapper.Instance, null, cancellationToken));
                }
            }
        }

        private static bool IsProject(WebTaskEntity webTask, string absoluteProjectPath) =>
            OptionModule.IsSome(webTask.Project.ProjectPath) && string.Equals(webTask.Project.ProjectPath.Value, absoluteProjectPath, StringComparison.Ordinal);

        private static FSharpOption<WebTaskAggregated> ToOption(WebTaskAggregated webTask) =>
            webTask == null ? FSharpOption<WebTaskAggregated>.None : FSharpOption<WebTaskAggregated>.Some(webTask);
    }

    /// <summary>Makes the web tasks service of a space over the configurations store and the gateway.</summary>
    public sealed class WebTasksServiceFactory : IWebTasksServiceFactory
    {
        private readonly IConfigurationsDbContext _configurationsDbContext;

        private readonly IWebHookApiClientFactory _webHookApiClientFactory;

        public WebTasksServiceFactory(IConfigurationsDbContext configurationsDbContext, IWebHookApiClientFactory webHookApiClientFactory)
        {
            _configurationsDbContext = configurationsDbContext;
            _webHookApiClientFactory = webHookApiClientFactory;
        }

        public IWebTasksService CreateNew(WebSpaceActiveLink webSpaceActiveLink) => new WebTasksService(_configurationsDbContext, _webHookApiClientFactory, webSpaceActiveLink);
    }
}
