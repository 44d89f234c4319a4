using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller
{
  /// <summary>
  /// GetInitialState builds the first state from the trigger condition; each later state comes from
  /// GetNewState applied to the current one.
  /// </summary>
  public interface IDbTriggerStateProvider
  {
    Task<DbTriggerState> GetInitialState(DbRowsAddedTriggerCondition triggerCondition, CancellationToken cancellationToken);
    Task<DbTriggerState> GetNewState(DbTriggerState currentState, CancellationToken cancellationToken);
    Task<FSharpResult<CSContracts.Database.DbColumn, Exception>> TryResolveColumn(string columnName, CSContracts.DbColumnType expectedColumnType, CancellationToken cancellationToken);
  }

  public interface IDbTriggerStateProviderFactory
  {
    /// <summary>
    /// One provider serves a single connector and table pair.
    /// </summary>
    IDbTriggerStateProvider Create(CSContracts.DataConnectors.DataConnectorBase connector, string tableName);
  }
}
