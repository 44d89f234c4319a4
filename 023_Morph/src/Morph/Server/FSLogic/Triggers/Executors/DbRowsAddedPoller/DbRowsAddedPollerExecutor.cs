using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller
{
    /// <summary>
    /// Polls a table of a database connector: the first run keeps the table's state as its condition tells (the maximum
    /// of the field, or the row count); each later run reads the state again and fires when it increased.
    /// </summary>
    public sealed class DbRowsAddedPollerExecutor : PollerExecutorBase<DbRowsAddedPollerConfiguration>
    {
        private readonly IDbTriggerStateProviderFactory stateProviderFactory;

        public DbRowsAddedPollerExecutor(PollerExecutorContext executionContext, DbRowsAddedPollerConfiguration configuration,
            IDbTriggerStateProviderFactory stateProviderFactory)
            : base(executionContext, configuration)
        {
            this.stateProviderFactory = stateProviderFactory;
        }

        public override async Task<TriggerExecutionResult> ExecuteAsync(FSharpOption<DataConnectorBase> connector, DbRowsAddedPollerConfiguration config,
            CancellationToken cancellationToken)
        {
            if (connector == null)
            {
                throw new InvalidOperationException("The connector " + config.ConnectorName?.Value?.AsString() + " was not found");
            }

            var stateProvider = this.stateProviderFactory.Create(connector.Value, config.TableName);
            var dataStore = this.executionContext.DataStoreClient;
            var stored = await dataStore.GetRawStringDataAsync(cancellationToken).ConfigureAwait(false);
            if (stored == null)
            {
                var initialState = await stateProvider.GetInitialState(config.Condition, cancellationToken).ConfigureAwait(false);
                await dataStore.SetRawStringDataAsync(initialState.ToRawString(), cancellationToken).ConfigureAwait(false);
                return TriggerExecutionResult.NoChangesDetected;
            }

            var currentState = DbTriggerState.FromRawString(stored.Value);
            var newState = await stateProvider.GetNewState(currentState, cancellationToken).ConfigureAwait(false);
            await dataStore.SetRawStringDataAsync(newState.ToRawString(), cancellationToken).ConfigureAwait(false);
            return currentState.IsIncreasedBy(newState)
                ? TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.None)
                : TriggerExecutionResult.NoChangesDetected;
        }
    }
}
