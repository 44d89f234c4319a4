/*
 * Builds the per-trigger context handed to listener and poller executors, as extension methods on
 * their factories. Shared parts come straight from the factory's fields, and name-specific parts
 * are requested from the factory's creators using the trigger's name.
 */
using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Server.FSLogic.Triggers.Executors;
using Morph.Server.FSLogic.Triggers.ListenerHost;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace App.Connectors
{
    internal static class ListenerContextFactory
    {
        public static ListenerExecutorContext CreateListenerExecutorContext(
            this ListenerExecutorFactory listenerExecutorFactory, ListenerSpecification listenerSpecification)
        {
            // The connector retriever is the factory's own instance, so every context this factory
            // builds shares it.
            return new ListenerExecutorContext(
                    listenerSpecification.ListenerName,
                    listenerExecutorFactory.listenerStatusNotifierFactor.CreateStatusNotifier(listenerSpecification.ListenerName),
                    listenerExecutorFactory.cachedConnectorRetriever);
        }
    }

    internal static class PollerContextFactory
    {
        public static PollerExecutorContext CreatePollerExecutorContext(
            this PollerExecutorFactory pollerExecutorFactory, PollerSpecification pollerSpecification)
        {
            // A poller context carries the same three parts as a listener context, plus a
            // data-store client requested for this poller name.
            return new PollerExecutorContext(
                    pollerSpecification.PollerName,
                    pollerExecutorFactory.pollerStatusNotifierFactory.CreateStatusNotifier(pollerSpecification.PollerName),
                    pollerExecutorFactory.cachedConnectorRetriever,
                    pollerExecutorFactory.pollerDataStoreClientFactor.CreateDataStoreClient(pollerSpecification.PollerName));
        }
    }
}
