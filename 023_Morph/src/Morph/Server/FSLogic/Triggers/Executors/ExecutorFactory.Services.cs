using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.Executors
{
    /// <summary>
    /// The services the listener executors are built with (read by App.Connectors.ListenerContextFactory).
    /// </summary>
    public sealed partial class ListenerExecutorFactory : IListenerExecutorFactory
    {
        internal readonly IListenerStatusNotifierFactory listenerStatusNotifierFactor;
        internal readonly ICachedConnectorRetriever cachedConnectorRetriever;

        public ListenerExecutorFactory(IListenerStatusNotifierFactory listenerStatusNotifierFactory, ICachedConnectorRetriever cachedConnectorRetriever)
        {
            this.listenerStatusNotifierFactor = listenerStatusNotifierFactory;
            this.cachedConnectorRetriever = cachedConnectorRetriever;
        }

        public ValueTask<IListenerExecutor> CreateExecutorAsync(ListenerSpecification listenerSpecification) => this.CreateExecutor(listenerSpecification);
    }

    /// <summary>
    /// The services the poller executors are built with (read by App.Connectors.PollerContextFactory); the e-mail and
    /// database pollers take theirs from the service provider.
    /// </summary>
    public sealed partial class PollerExecutorFactory : IPollerExecutorFactory
    {
        internal readonly IPollerStatusNotifierFactory pollerStatusNotifierFactory;
        internal readonly ICachedConnectorRetriever cachedConnectorRetriever;
        internal readonly IPollerDataStoreClientFactory pollerDataStoreClientFactor;
        internal readonly IServiceProvider serviceProvider;

        public PollerExecutorFactory(IPollerStatusNotifierFactory pollerStatusNotifierFactory, ICachedConnectorRetriever cachedConnectorRetriever,
            IPollerDataStoreClientFactory pollerDataStoreClientFactory, IServiceProvider serviceProvider)
        {
            this.pollerStatusNotifierFactory = pollerStatusNotifierFactory;
            this.cachedConnectorRetriever = cachedConnectorRetriever;
            this.pollerDataStoreClientFactor = pollerDataStoreClientFactory;
            this.serviceProvider = serviceProvider;
        }

        public ValueTask<IPollerExecutor> CreateExecutorAsync(PollerSpecification item) => this.CreateExecutor(item);
    }
}
