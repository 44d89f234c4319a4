using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.Executors
{
    /// <summary>
    /// Sends the status messages of the trigger host's executors to the server through the host's response sender, each
    /// in an envelope with the executor's key.
    /// </summary>
    public sealed class HostedExecutorStatusNotifierFactory : IPollerStatusNotifierFactory, IListenerStatusNotifierFactory
    {
        private readonly IHostedExecutorResponseSender responseSender;

        public HostedExecutorStatusNotifierFactory(IHostedExecutorResponseSender responseSender)
        {
            this.responseSender = responseSender;
        }

        IPollerStatusNotifier IPollerStatusNotifierFactory.CreateStatusNotifier(TriggerExecutorInstanceKey triggerInstanceId) =>
            new StatusNotifier(this.responseSender, triggerInstanceId);

        IListenerStatusNotifier IListenerStatusNotifierFactory.CreateStatusNotifier(TriggerExecutorInstanceKey triggerInstanceId) =>
            new StatusNotifier(this.responseSender, triggerInstanceId);

        private sealed class StatusNotifier : IPollerStatusNotifier, IListenerStatusNotifier
        {
            private readonly IHostedExecutorResponseSender responseSender;
            private readonly TriggerExecutorInstanceKey key;

            public StatusNotifier(IHostedExecutorResponseSender responseSender, TriggerExecutorInstanceKey key)
            {
                this.responseSender = responseSender;
                this.key = key;
            }

            ValueTask IPollerStatusNotifier.Report(HostedExecutorMessage message) =>
                new ValueTask(this.responseSender.SendMessageAsync(new HostedExecutorMessageEnvelope(this.key, message)));

            Task IListenerStatusNotifier.Report(HostedExecutorMessage message) =>
                this.responseSender.SendMessageAsync(new HostedExecutorMessageEnvelope(this.key, message));
        }
    }

    /// <summary>
    /// Gives each poller a client of the trigger host's data store, keyed by the poller and the execution id set for the
    /// run. The etag of the last remembered value is kept for the next recall.
    /// </summary>
    public sealed class PollerDataStoreClientFactory : IPollerDataStoreClientFactory
    {
        private readonly ITriggersDataStoreClient dataStoreClient;

        public PollerDataStoreClientFactory(ITriggersDataStoreClient dataStoreClient)
        {
            this.dataStoreClient = dataStoreClient;
        }

        public IPollerDataStoreClient CreateDataStoreClient(TriggerExecutorInstanceKey triggerInstanceId) =>
            new PollerDataStoreClient(this.dataStoreClient, triggerInstanceId);

        private sealed class PollerDataStoreClient : IManageablePollerDataStoreClient
        {
            private readonly ITriggersDataStoreClient dataStoreClient;
            private readonly TriggerExecutorInstanceKey key;
            private TriggerExecutionId executionId;
            private Guid etag;

            public PollerDataStoreClient(ITriggersDataStoreClient dataStoreClient, TriggerExecutorInstanceKey key)
            {
                this.dataStoreClient = dataStoreClient;
                this.key = key;
            }

            public void SetExecutionId(TriggerExecutionId triggerExecutionId) => this.executionId = triggerExecutionId;

            public async ValueTask<FSharpOption<string>> GetRawStringDataAsync(CancellationToken cancellationToken)
            {
                var result = await this.dataStoreClient.TryRecall(this.key, this.executionId, this.etag, cancellationToken).ConfigureAwait(false);
                return result is DataStoreRecallResult.Data data ? FSharpOption<string>.Some(data.raw) : FSharpOption<string>.None;
            }

            public async ValueTask SetRawStringDataAsync(string state, CancellationToken cancellationToken)
            {
                this.etag = await this.dataStoreClient.RememberAsync(this.key, this.executionId, state, cancellationToken).ConfigureAwait(false);
            }

            public async ValueTask ForgetAsync(CancellationToken cancellationToken)
            {
                if (this.executionId != null)
                {
                    await this.dataStoreClient.ForgetAsync(this.key, this.executionId, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
