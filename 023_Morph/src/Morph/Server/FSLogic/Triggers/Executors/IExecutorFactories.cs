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

namespace Morph.Server.FSLogic.Triggers.Executors
{
  public interface IListenerExecutorFactory
  {
    /// <summary>
    /// ValueTask lets creation complete synchronously; await the result only once.
    /// </summary>
    ValueTask<Morph.Server.FSLogic.Triggers.ListenerHost.IListenerExecutor> CreateExecutorAsync(ListenerSpecification listenerSpecification);
  }

  public interface IPollerExecutorFactory
  {
    ValueTask<Morph.Server.FSLogic.Triggers.PollerHost.IPollerExecutor> CreateExecutorAsync(Models.Triggers.HostedExecution.PollerSpecification item);
  }
}
