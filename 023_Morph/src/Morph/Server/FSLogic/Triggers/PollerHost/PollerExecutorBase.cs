using System;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers.PollerHost
{
    /// <summary>
    /// What a poller's executor works with: its key, the notifier its status messages go through, the connector cache and
    /// the data store that keeps its state between runs.
    /// </summary>
    public sealed class PollerExecutorContext
    {
        public PollerExecutorContext(TriggerExecutorInstanceKey instanceKey, IPollerStatusNotifier statusNotifier,
            ICachedConnectorRetriever cachedConnectorRetriever, IPollerDataStoreClient dataStoreClient)
        {
            this.InstanceKey = instanceKey;
            this.StatusNotifier = statusNotifier;
            this.CachedConnectorRetriever = cachedConnectorRetriever;
            this.DataStoreClient = dataStoreClient;
        }

        public TriggerExecutorInstanceKey InstanceKey { get; }

        public IPollerStatusNotifier StatusNotifier { get; }

        public ICachedConnectorRetriever CachedConnectorRetriever { get; }

        public IPollerDataStoreClient DataStoreClient { get; }
    }

    /// <summary>
    /// One polling run: its execution id and the source that cancels it.
    /// </summary>
    public partial class ExecutionSession
    {
        public ExecutionSession(TriggerExecutionId executionId)
        {
            this.executionId = executionId;
            this._cts = new CancellationTokenSource();
        }
    }

    /// <summary>
    /// The part every poller's executor shares: it reports Ready once registered, and for each run reports Executing,
    /// reads the connector its configuration names from the run's repository, and hands on to
    /// <see cref="ExecuteAsync"/>; the run's result (or its failure) is reported as Executed. One run at a time: a run
    /// asked for while another goes on is skipped.
    /// </summary>
    public abstract class PollerExecutorBase<TConfiguration> : IPollerExecutor where TConfiguration : PollerConfiguration
    {
        private readonly object sync = new object();
        private ExecutionSession session;

        protected PollerExecutorBase(PollerExecutorContext executionContext, TConfiguration configuration)
        {
            this.executionContext = executionContext;
            this.Configuration = configuration;
        }

        protected readonly PollerExecutorContext executionContext;

        public TConfiguration Configuration { get; private set; }

        /// <summary>
        /// Reads what changed since the last run, with the state this poller keeps in its data store.
        /// </summary>
        public abstract Task<TriggerExecutionResult> ExecuteAsync(FSharpOption<DataConnectorBase> connector, TConfiguration config, CancellationToken cancellationToken);

        public ValueTask Report(HostedExecutorMessage message) => this.executionContext.StatusNotifier.Report(message);

        public ValueTask RegisterAsync() => this.Report(HostedExecutorMessage.Ready);

        public async ValueTask UnregisterAsync()
        {
            await this.CancelPollingAsync().ConfigureAwait(false);
            await this.Report(HostedExecutorMessage.Destroyed).ConfigureAwait(false);
        }

        public async Task RunExecuteAsync(PollerRunExecuteContext context)
        {
            var newSession = new ExecutionSession(context.ExecutionId);
            lock (this.sync)
            {
                if (this.session != null)
                {
                    newSession.Dispose();
                    return;
                }

                this.session = newSession;
            }

            try
            {
                await this.Report(HostedExecutorMessage.NewExecuting(context.ExecutionId)).ConfigureAwait(false);
                if (this.executionContext.DataStoreClient is IManageablePollerDataStoreClient manageable)
                {
                    manageable.SetExecutionId(context.ExecutionId);
                }

                var config = this.Configuration;
                var connector = FSharpOption<DataConnectorBase>.None;
                if (config.connectorName != null)
                {
                    try
                    {
                        connector = await this.executionContext.CachedConnectorRetriever
                            .GetConnectorByNameAsync(context.RepositoryToken, config.connectorName.Value).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        await this.Report(HostedExecutorMessage.NewExecuted(context.ExecutionId, TriggerExecutionResult.NewExecutionFailed(ex))).ConfigureAwait(false);
                        return;
                    }
                }

                await PollerExecutorAsync.RunPollerExecutionAsync(this, context, newSession, config, connector).ConfigureAwait(false);
            }
            finally
            {
                lock (this.sync)
                {
                    this.session = null;
                }

                newSession.Dispose();
            }
        }

        public async ValueTask CancelPollingAsync()
        {
            ExecutionSession current;
            lock (this.sync)
            {
                current = this.session;
            }

            if (current != null)
            {
                await this.Report(HostedExecutorMessage.NewCancelling(current.executionId)).ConfigureAwait(false);
                current._cts.Cancel();
            }
        }

        /// <summary>
        /// The next run reads the new configuration; the state kept for the old one is forgotten.
        /// </summary>
        public async ValueTask ReconfigureAsync(PollerConfiguration item)
        {
            var previous = this.Configuration;
            this.Configuration = (TConfiguration)item;
            await this.ApplyReconfigurationAsync(previous, this.Configuration).ConfigureAwait(false);
            await this.Report(HostedExecutorMessage.NewConfigurationChanged(item.DocumentVersion)).ConfigureAwait(false);
        }

        protected virtual ValueTask ApplyReconfigurationAsync(TConfiguration previous, TConfiguration updated) =>
            this.executionContext.DataStoreClient.ForgetAsync(CancellationToken.None);
    }
}
