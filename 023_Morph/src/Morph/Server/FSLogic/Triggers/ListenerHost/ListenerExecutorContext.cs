using System.Threading;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers.ListenerHost
{
    /// <summary>
    /// What a listener's executor works with: its key, the notifier its status messages go through and the connector
    /// cache. Listeners keep no state in a data store.
    /// </summary>
    public sealed class ListenerExecutorContext
    {
        public ListenerExecutorContext(TriggerExecutorInstanceKey instanceKey, IListenerStatusNotifier statusNotifier,
            ICachedConnectorRetriever cachedConnectorRetriever)
        {
            this.InstanceKey = instanceKey;
            this.StatusNotifier = statusNotifier;
            this.CachedConnectorRetriever = cachedConnectorRetriever;
        }

        public TriggerExecutorInstanceKey InstanceKey { get; }

        public IListenerStatusNotifier StatusNotifier { get; }

        public ICachedConnectorRetriever CachedConnectorRetriever { get; }
    }

    /// <summary>
    /// One registration of a listener: the execution id its notifications belong to and the source that ends it.
    /// </summary>
    public partial class ListeningSession
    {
        public ListeningSession(TriggerExecutionId executionId)
        {
            this.executionId = executionId;
            this._cts = new CancellationTokenSource();
        }

        public TriggerExecutionId ExecutionId => this.executionId;

        public CancellationToken Token => this._cts.Token;
    }
}
