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

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// The executions of the web tasks of one space, kept in memory (an execution is a runtime record, not
    /// persisted): each is added pending from its gateway execution, with the web task its gateway web task is
    /// synced to, and follows the states and status texts its handler sets until it is removed once completed.
    /// </summary>
    public sealed class WebTaskExecutionsService : IWebTaskExecutionsService
    {
        private readonly IWebTasksService _webTasksService;
        private readonly ConcurrentDictionary<WebTaskExecutionId, WebTaskExecution> _executions = new ConcurrentDictionary<WebTaskExecutionId, WebTaskExecution>();

        public WebTaskExecutionsService(IWebTasksService webTasksService)
        {
            _webTasksService = webTasksService;
        }

        public Task InitAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task<WebTaskExecution[]> GetAllAsync(CancellationToken cancellationToken) =>
            Task.FromResult(_executions.Values.OrderBy(execution => execution.creationDate).ToArray());

        public async Task<WebTaskExecution> AddNewPendingAsync(GatewayWebTaskExecution gatewayWebTaskExecution, CancellationToken cancellationToken)
        {
            var fqn = gatewayWebTaskExecution.refersTo;
            var webTask = await _webTasksService.TryGetByFqnAsync(new GatewayWebTaskFqn(fqn.TenantId, fqn.GatewayWebSpaceId, fqn.GatewayWebTaskId), cancellationToken)
                .ConfigureAwait(false);
            var execution = new WebTaskExecution
            {
                webTaskName = webTask == null ? fqn.GatewayWebTaskId : webTask.Value.WebTask.Configuration.Name,
                webTask = webTask == null ? FSharpOption<WebTaskEntity>.None : FSharpOption<WebTaskEntity>.Some(webTask.Value.WebTask),
                gatewayUserIdentity = gatewayWebTaskExecution.gatewayUserIdentity,
                fqn = fqn,
                executionId = WebTaskExecutionId.FromString(fqn.GatewayWebTaskExecutionId),
                creationDate = DateTime.UtcNow,
                _webTaskExecutionState = WebTaskExecutionState.Pending,
                _statusText = string.Empty
            };
            return _executions.GetOrAdd(execution.executionId, execution);
        }

        public Task<FSharpOption<WebTaskExecution>> TryGetAsync(GatewayWebTaskExecutionFqn fqn, CancellationToken cancellationToken) =>
            Task.FromResult(Find(fqn));

        public Task<FSharpOption<WebTaskExecution>> TryGetAsync(WebTaskExecutionId executionId, CancellationToken cancellationToken) =>
            Task.FromResult(_executions.TryGetValue(executionId, out var execution) ? FSharpOption<WebTaskExecution>.Some(execution) : FSharpOption<WebTaskExecution>.None);

        public Task SetStateAsync(GatewayWebTaskExecutionFqn fqn, WebTaskExecutionState webTaskExecutionState, CancellationToken cancellationToken)
        {
            var execution = Find(fqn);
            if (execution != null)
            {
                execution.Value._webTaskExecutionState = webTaskExecutionState;
            }
            return Task.CompletedTask;
        }

        public Task SetStatusTextAsync(GatewayWebTaskExecutionFqn fqn, string statusText, CancellationToken cancellationToken)
        {
            var execution = Find(fqn);
            if (execution != null)
            {
                execution.Value._statusText = statusText;
            }
            return Task.CompletedTask;
        }

        /// <summary>Only an execution in a final state (succeeded, cancelled or failed) is removed.</summary>
        public Task RemoveCompletedAsync(WebTaskExecutionId executionId, CancellationToken cancellationToken)
        {
            if (_executions.TryGetValue(executionId, out var execution))
            {
                var state = execution._webTaskExecutionState;
                if (state.IsSuccess || state.IsCanceled || state.IsFailed || state.IsValidationFailed || state.IsGatewayFinalFailed)
                {
                    _executions.TryRemove(executionId, out _);
                }
            }
            return Task.CompletedTask;
        }

        private FSharpOption<WebTaskExecution> Find(GatewayWebTaskExecutionFqn fqn)
        {
            var execution = _executions.Values.FirstOrDefault(candidate => candidate.fqn.Equals(fqn));
            return execution == null ? FSharpOption<WebTaskExecution>.None : FSharpOption<WebTaskExecution>.Some(execution);
        }
    }

    /// <summary>Makes the web task executions service over the web tasks service of a space.</summary>
    public sealed class WebTaskExecutionsServiceFactory : IWebTaskExecutionsServiceFactory
    {
        public IWebTaskExecutionsService CreateNew(IWebTasksService webTasksService) => new WebTaskExecutionsService(webTasksService);
    }
}
