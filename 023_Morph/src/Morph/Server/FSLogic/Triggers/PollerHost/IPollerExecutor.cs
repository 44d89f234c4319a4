using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.PollerHost
{
  public partial class ExecutionSession : IDisposable
  {
    internal TriggerExecutionId executionId;
    internal CancellationTokenSource _cts;
  }

  public interface IManageablePollerDataStoreClient : IPollerDataStoreClient
  {
    /// <summary>
    /// The data methods take no execution id, so it has to be set here before they are called for a
    /// given execution.
    /// </summary>
    void SetExecutionId(TriggerExecutionId triggerExecutionId);
  }

  public interface IPollerDataStoreClientFactory
  {
    IPollerDataStoreClient CreateDataStoreClient(TriggerExecutorInstanceKey triggerInstanceId);
  }

  /// <summary>
  /// None of these members take a key, so their scope comes from the instance key given to the
  /// factory and, for the manageable client, the execution id set through SetExecutionId.
  /// </summary>
  public interface IPollerDataStoreClient
  {
    ValueTask<FSharpOption<string>> GetRawStringDataAsync(CancellationToken cancellationToken);
    ValueTask SetRawStringDataAsync(string state, CancellationToken cancellationToken);
    ValueTask ForgetAsync(CancellationToken cancellationToken);
  }

  public interface IPollerExecutor
  {
    /// <summary>
    /// Only this member returns Task; the ValueTask results of the others must be awaited only
    /// once, while this Task may be stored and awaited again.
    /// </summary>
    Task RunExecuteAsync(PollerRunExecuteContext context);
    ValueTask UnregisterAsync();
    ValueTask RegisterAsync();
    ValueTask CancelPollingAsync();
    ValueTask ReconfigureAsync(PollerConfiguration item);
  }

  public interface IPollerStatusNotifierFactory
  {
    IPollerStatusNotifier CreateStatusNotifier(TriggerExecutorInstanceKey triggerInstanceId);
  }

  public interface IPollerStatusNotifier
  {
    ValueTask Report(HostedExecutorMessage message);
  }
}
