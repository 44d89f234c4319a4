using System;
using System.Reflection;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.EventBusHandlers;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The server counts as started only once each feature core (API server, tasks, data catalog, web automation)
// has reported its start: three of them, or one reported twice, leave it starting.
public class ServerCoreStartTests
{
    [Fact]
    public async Task The_server_is_started_when_every_feature_core_has_reported()
    {
        var log = DispatchProxy.Create<IServerLogger, Nothing>();
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), log, new EventIdSequenceGenerator());
        var status = new GlobalServerStatusService(new EventBusPipe<GlobalServerStatusService>(bus),
            DispatchProxy.Create<IInitiatorContextFactory, Nothing>(), null);
        var hub = new ServerServicesCoreEventMultiplexerHub(
            new MailboxServiceGeneric<EventBase>(new EventBusPipe<MailboxServiceBase<EventBase>>(bus)), log, status, bus);
        status.SetStep(GlobalServerStatus.CoreServicesStarted);

        await hub.HandleAsync(new TasksServiceCoreStartedEvent(null));
        await hub.HandleAsync(new DataCatalogServiceCoreStartedEvent(null));
        await hub.HandleAsync(new DataCatalogServiceCoreStartedEvent(null));
        await hub.HandleAsync(new ApiServerServiceCoreStartedEvent(null));
        Assert.Equal(GlobalServerStatus.CoreServicesStarted, status.GlobalServerStatus);

        await hub.HandleAsync(new WebAutomationServiceCoreStartedEvent(null));
        Assert.True(status.IsReady());
    }
}
