using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Service responsible for managing web task executions
    /// </summary>
    public interface IWebTaskExecutionsService
{
  /// <summary>
  /// Returns all web task executions
  /// </summary>
  Task<WebTaskExecution[]> GetAllAsync(CancellationToken cancellationToken);

  /// <summary>
  /// Initializes the service; called before the other operations are used.
  /// </summary>
  Task InitAsync(CancellationToken cancellationToken);

  /// <summary>
  /// Adds new pending web task execution
  /// </summary>
  Task<WebTaskExecution> AddNewPendingAsync(GatewayWebTaskExecution gatewayWebTaskExecution, CancellationToken cancellationToken);

  /// <summary>
  /// Looks up an execution by its fully qualified gateway name; returns None when it is not found.
  /// The overload taking an execution id does the same lookup by id.
  /// </summary>
  Task<FSharpOption<WebTaskExecution>> TryGetAsync(GatewayWebTaskExecutionFqn fqn, CancellationToken cancellationToken);

  /// <summary>
  /// Updates the state of the execution
  /// </summary>
  Task SetStateAsync(GatewayWebTaskExecutionFqn fqn, WebTaskExecutionState webTaskExecutionState, CancellationToken cancellationToken);

  /// <summary>
  /// Updates web task execution status text
  /// </summary>
  Task SetStatusTextAsync(GatewayWebTaskExecutionFqn fqn, string statusText, CancellationToken cancellationToken);

  /// <summary>
  /// Removes completed execution from the list of executions
  /// </summary>
  Task RemoveCompletedAsync(WebTaskExecutionId executionId, CancellationToken cancellationToken);

  /// <summary>
  /// Trie gets web task execution by id
  /// </summary>
  Task<FSharpOption<WebTaskExecution>> TryGetAsync(WebTaskExecutionId executionId, CancellationToken cancellationToken);
}
}
