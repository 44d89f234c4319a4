using System;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
  /// <summary>
  /// The trigger runtime of one space's task feature: the connectors of the space (as the space's guarded
  /// connector collection gives them) that a trigger of each kind can read. The poller executors take an e-mail
  /// connector that fetches mail, a database connector, or a web location connector; the other kinds read none.
  /// The executors themselves run in the trigger host of the agent, so starting the runtime starts nothing here.
  /// </summary>
  public sealed partial class TriggersRuntimeService
  {
    public TriggersRuntimeService(ISystemScopedConnectorsService systemScopedConnectorsService)
    {
      this.systemScopedConnectorsService = systemScopedConnectorsService;
    }

    public Task<DataConnectorBase[]> GetApplicableConnectors(NotificationSourceType triggerType)
    {
      if (!_initialized) throw new InvalidOperationException("The triggers runtime has not been initialized with its space.");
      var connectors = systemScopedConnectorsService.GetGuardedConnectorsCollection(_serverSpace).AsEnumerable();
      Func<DataConnectorBase, bool> applies = triggerType is NotificationSourceType.Poller poller
        ? poller.Item switch
        {
          PollerType.EmailReceivedPoller => c => c is ICanFetchEmail,
          PollerType.DbRowsAddedPoller => c => c is DbDataConnectorBase,
          PollerType.WebResponseChangedPoller => c => c is WebLocationDataConnector,
          _ => _ => false,
        }
        : _ => false;
      return Task.FromResult(connectors.Where(applies).ToArray());
    }

    public Task Initialize(IServerSpace space)
    {
      _serverSpace = space;
      _initialized = true;
      return Task.CompletedTask;
    }

    public Task StartAsync() => Task.CompletedTask;

    public Task ShutdownAsync()
    {
      _initialized = false;
      return Task.CompletedTask;
    }
  }
}
