/*
 * Manages trigger executors of two kinds, pollers and listeners, as a hosted background service.
 * Commands sent to the host are applied to those executors. ProcessCommandAsync dispatches each
 * command by its kind. A register command builds an executor through the matching factory, caches
 * it by instance key, then registers it. An unregister command removes the executor and then
 * unregisters it. Any other command acts only on an executor that is already cached and is skipped
 * when no executor has that key. ExecuteAsync starts the command loop on the service's own token
 * source, which StopAsync cancels.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

using Microsoft.Extensions.Logging;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;
using Microsoft.FSharp.Core;
namespace Morph.Server.FSLogic.Triggers.Executors;

public partial class TriggerExecutorsHostingService : BackgroundService
{
  private readonly IPollerExecutorFactory pollerFactory;
  private readonly IListenerExecutorFactory listenerFactory;
  private readonly ILogger<TriggerExecutorsHostingService> logger;

  // State - keeps track of trigger controller instances
  private readonly ConcurrentDictionary<TriggerExecutorInstanceKey, IPollerExecutor> _pollers =
    new ConcurrentDictionary<TriggerExecutorInstanceKey, IPollerExecutor>();
  /// <summary>
  /// Listeners are cached apart from pollers, so a poller and a listener may share the same
  /// instance key without conflict.
  /// </summary>
  private readonly ConcurrentDictionary<TriggerExecutorInstanceKey, IListenerExecutor> _listeners =
    new ConcurrentDictionary<TriggerExecutorInstanceKey, IListenerExecutor>();

  /// <summary>
  /// This token, not the host's stopping token, is what the command loop receives, so the loop ends
  /// only when StopAsync cancels it.
  /// </summary>
  private readonly CancellationTokenSource cts = new CancellationTokenSource();

  public TriggerExecutorsHostingService(
    IPollerExecutorFactory pollerFactory,
    IListenerExecutorFactory listenerFactory,
    ILogger<TriggerExecutorsHostingService> logger)
  {
    this.pollerFactory = pollerFactory;
    this.listenerFactory = listenerFactory;
    this.logger = logger;
  }

  // Executes the next command
  private async ValueTask ProcessCommandAsync(TriggerHostCommandData request)
  {
    var hostCommand = request.Command;
    if (hostCommand is TriggerHostCommand.PollerCommand pollerCommand)
    {
      var executorInstanceId = pollerCommand._executorInstanceId;
      var command = pollerCommand._command;
      if (command is PollerHostCommand.RegisterPoller registerPoller)
      {
        // 1. Create a new poller instance
        var configuration = registerPoller.Item;
        var specification = new PollerSpecification(executorInstanceId, configuration);
        // The executor is created before the cache is checked for the key.
        var poller = await pollerFactory.CreateExecutorAsync(specification).ConfigureAwait(false);
        // 2. Add the poller to the cache
        if (_pollers.TryAdd(executorInstanceId, poller))
        {
          // 3. Register the poller
          await poller.RegisterAsync().ConfigureAwait(false);
        }
      }
      else if (command.IsUnregisterPoller)
      {
        // Removing the poller before unregistering it means later commands for this key no longer
        // find it while it shuts down.
        if (_pollers.TryRemove(executorInstanceId, out var poller))
        {
          await poller.UnregisterAsync();
        }
      }
      else if (command is PollerHostCommand.ExecutePolling executePolling)
      {
        var executionId = executePolling._executionId;
        var repositoryToken = executePolling._repositoryToken;
        if (_pollers.TryGetValue(executorInstanceId, out var poller))
        {
          var context = new PollerRunExecuteContext(executionId, repositoryToken);
          // The run is started without being awaited, so command processing goes on while polling
          // runs. Its completion and any exception are not observed here.
          _ = poller.RunExecuteAsync(context).ConfigureAwait(false);
        }
      }
      else if (command.IsCancelPolling)
      {
        if (_pollers.TryGetValue(executorInstanceId, out var poller))
        {
          await poller.CancelPollingAsync().ConfigureAwait(false);
        }
      }
      else if (command is PollerHostCommand.ReconfigurePoller reconfigurePoller)
      {
        var configuration = reconfigurePoller.Item;
        // If an instance with the same id is loaded already then re-configure it
        if (_pollers.TryGetValue(executorInstanceId, out var poller))
        {
          await poller.ReconfigureAsync(configuration).ConfigureAwait(false);
        }
      }
    }
    else if (hostCommand is TriggerHostCommand.ListenerCommand listenerCommand)
    {
      var executorInstanceId = listenerCommand._executorInstanceId;
      var command = listenerCommand._command;
      if (command is ListenerHostCommand.RegisterListener registerListener)
      {
        var repositoryToken = registerListener._repositoryToken;
        var executionId = registerListener._executionId;
        var configuration = registerListener._configuration;
        var specification = new ListenerSpecification(executorInstanceId, configuration);
        var listener = await listenerFactory.CreateExecutorAsync(specification).ConfigureAwait(false);
        // Unlike a poller, a listener gets its execution context at registration time rather than
        // per run.
        var context = new ListenerRunExecuteContext(executionId, repositoryToken);
        // As with pollers, a listener whose key is already cached is left unregistered.
        if (_listeners.TryAdd(executorInstanceId, listener))
        {
          await listener.RegisterAsync(context).ConfigureAwait(false);
        }
      }
      else if (command is ListenerHostCommand.ReconfigureListener reconfigureListener)
      {
        var configuration = reconfigureListener.Item;
        if (_listeners.TryGetValue(executorInstanceId, out var listener))
        {
          await listener.ReconfigureAsync(configuration).ConfigureAwait(false);
        }
      }
      else if (command.IsUnregisterListener)
      {
        // A key that is not cached is ignored, so a repeated unregister does nothing.
        if (_listeners.TryRemove(executorInstanceId, out var listener))
        {
          await listener.UnregisterAsync();
        }
      }
    }
  }

  protected override async Task ExecuteAsync(CancellationToken ct)
  {
    // The loop task is discarded, so ExecuteAsync completes at once while command processing
    // continues in the background.
    _ = ProcessCommandsAsync(cts.Token);
  }

  /// Invoked when the host is requesting shutdown
  public override async Task StopAsync(CancellationToken ct)
  {
    // Cancelling here stops the command loop started in ExecuteAsync.
    cts.Cancel();
  }
}
