/*
 * Picks and builds the concrete executor for a trigger specification. Each factory first builds
 * the execution context through the extension methods, then matches the runtime class of the
 * specification's configuration object in case order. It passes the context and the typed
 * configuration to the matching executor. Email and database pollers also resolve services from
 * the factory's service provider at this point. A configuration class with no case throws instead
 * of yielding an executor.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using App.Connectors;

using Morph.Server.FSLogic.Models.Triggers.HostedExecution;
using Morph.Engine.Email.Interfaces;
using Morph.Server.FSLogic.Triggers.Executors.EmailReceivedPoller;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller;
using Morph.Server.FSLogic.Triggers.Executors.FakePoller;
using Morph.Server.FSLogic.Triggers.PollerHost;
using Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller;
using Morph.Server.FSLogic.Triggers.Executors.FileEventsListener;
using Morph.Server.FSLogic.Triggers.Executors.FakeListener;
using Morph.Server.FSLogic.Triggers.ListenerHost;

namespace Morph.Server.FSLogic.Triggers.Executors
{
    public sealed partial class ListenerExecutorFactory
    {
        public async ValueTask<IListenerExecutor> CreateExecutor(ListenerSpecification listenerSpecification)
        {
            var executionContext = this.CreateListenerExecutorContext(listenerSpecification);

            // ListenerType holds a configuration object, not an enum; each case is a type pattern
            // that also binds the object as its concrete class.
            switch (listenerSpecification.ListenerType)
            {
                case FileSystemListenerConfiguration fileEventsConfig:
                    return new FileEventsListenerExecutor(executionContext, fileEventsConfig);

                case FakeListenerConfiguration fakeBinaryTriggerConfig:
                    return new FakeListenerExecutor(executionContext, fakeBinaryTriggerConfig);
                default:
                    // Reached for any configuration class without a case, and for null, since type
                    // patterns never match null.
                    throw new Exception("Unknown filter type");
            }
        }
    }

    public sealed partial class PollerExecutorFactory
    {
        /// <summary>
        /// Same flow as the listener factory, with four poller kinds.
        /// </summary>
        public async ValueTask<IPollerExecutor> CreateExecutor(PollerSpecification pollerSpecification)
        {
            var executionContext = this.CreatePollerExecutorContext(pollerSpecification);

            switch (pollerSpecification.PollerType)
            {
                case EmailReceivedPollerConfiguration emailConfig:

                    // GetRequiredService throws if the interface is not registered, so a missing
                    // registration fails here, when the executor is created.
                    var emailCursorService = this.serviceProvider.GetRequiredService<IEmailCursorService>();

                    var emailReceivedPollerExecutor =
                                    new EmailReceivedPollerExecutor(
                                                    executionContext,
                                                    emailConfig,
                                                    emailCursorService
                                                    );
                    return emailReceivedPollerExecutor;

                case DbRowsAddedPollerConfiguration dbTriggerConfig:
                    // Looked up on every call that reaches this case, like the email cursor
                    // service.
                    var dbTriggerStateProviderFactory = serviceProvider.GetRequiredService<IDbTriggerStateProviderFactory>();

                    var dbRowsAddedPollerExecutor = new DbRowsAddedPollerExecutor(
                        executionContext,
                        dbTriggerConfig,
                        dbTriggerStateProviderFactory
                    );
                    return dbRowsAddedPollerExecutor;

                case FakePollerConfiguration fakePollerConfig:
                    return new FakePollerExecutor(executionContext, fakePollerConfig);

                case WebResponseChangedPollerConfiguration webResponseCheckConfig:

                    return new WebResponseChangedPollerExecutor(executionContext, webResponseCheckConfig);

                default:
                    throw new Exception("Unknown filter type");

            }
        }
    }


}
