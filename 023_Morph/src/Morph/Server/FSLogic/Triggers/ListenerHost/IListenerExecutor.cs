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

namespace Morph.Server.FSLogic.Triggers.ListenerHost
{
  public interface IListenerCallback
  {
    void NotifyChanges(string[] changes);
    void NotifySomethingChanged();
    void NotifyError(Exception error);
  }

  public partial class ListeningSession : IDisposable
  {
    internal TriggerExecutionId executionId;
    internal CancellationTokenSource _cts;
  }

  public interface IListenerExecutor
  {
    ValueTask RegisterAsync(ListenerRunExecuteContext context);
    ValueTask UnregisterAsync();
    ValueTask ReconfigureAsync(ListenerConfiguration item);
  }

  public interface IListenerStatusNotifier
  {
    Task Report(HostedExecutorMessage message);
  }

  public interface IListenerStatusNotifierFactory
  {
    IListenerStatusNotifier CreateStatusNotifier(TriggerExecutorInstanceKey triggerInstanceId);
  }
}
