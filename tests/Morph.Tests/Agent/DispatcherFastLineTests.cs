// An agent's run session result, published as the agent publishes it (003 RemoteRunSessionResultPublishingService over
// its DispatcherFastLineService client), reaches the dispatcher's FastLine server (021 DispatcherFastLineService and its
// upload handlers) and is kept by the server's result manager: the ticket the agent gets back reads the dataset back.
// An agent without a session the server gave it is refused.
using System;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Morph.Agent.Model;
using Morph.Agent.Services;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.Server.BusinessLogic.AgentSdk.FastLine;
using Morph.Server.BusinessLogic.AgentSdk.Model;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;
using AgentFastLine = Morph.Agent.FastLine.DispatcherFastLineService;

namespace Morph.Tests.Agent;

public class DispatcherFastLineTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("morph-dispatcher-fastline").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task A_result_the_agent_uploads_is_kept_by_the_result_manager_under_its_ticket()
    {
        var file = Path.Combine(_root, "settings.xml");
        new ServerSettings(_root).ToXml().Save(file);
        var fileSystem = new FileSystem();
        var logger = DispatchProxy.Create<IServerLogger, Nothing>();
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), logger, new EventIdSequenceGenerator());
        var settings = new SettingsManager(fileSystem, file, bus, new SystemFolderProvider(fileSystem, _root));
        using var results = new ResultManagerService(settings, fileSystem, logger, new EventBusPipe<ResultManagerService>(bus));
        results.Initialize();
        var publishing = new RunSessionResultPublishingService(results,
            new RunSessionOutputStreamsStorage(new TTLConcurrentDictionary<string, RunSessionOutputStreamMailbox>()));

        var sessions = new RemoteRemoteAgentsSessionManager(new DateTimeProvider());
        var agentId = Guid.NewGuid();
        Assert.True(sessions.TryExchangeBootstrap(agentId, sessions.CreateBootstrapOtp(agentId), out var session));
        var dispatcherConfiguration = new AgentDispatcherConfiguration();
        await using var dispatcher = new DispatcherFastLineService(dispatcherConfiguration, sessions,
            new IFastLineUploadHandler[] { new RunSessionResultUploadHandler(publishing), new RunSessionResultWithPreviewUploadHandler(publishing), new PartialResultUploadHandler(publishing) },
            Array.Empty<IFastLineDownloadHandler>());
        await dispatcher.StartAsync(CancellationToken.None);
        var agent = Options.Create(new AgentStartupParameters { AgentInstanceId = agentId, AgentDispatcherId = dispatcherConfiguration.AgentDispathcherId });
        var content = Encoding.UTF8.GetBytes("region;sales\nnorth;12\nsouth;7");
        try
        {
            var ticket = await new RemoteRunSessionResultPublishingService(null!, new AgentFastLine(agent, new FastLineClientFactory(() => session)))
                .PublishAsync(new MemoryStream(content), "Default", "Sales", CancellationToken.None);

            using (var container = await results.GetResult(new InitiatorContext(null, null, null, null, null, null, null), ticket.TicketContent, "default", CancellationToken.None))
            {
                Assert.False(container.IsNotFound);
                Assert.Equal("Sales", container.DefaultFileName);
                var read = new MemoryStream();
                await container.ResultStream.CopyToAsync(read);
                Assert.Equal(content, read.ToArray());
            }

            var stranger = new RemoteRunSessionResultPublishingService(null!, new AgentFastLine(agent, new FastLineClientFactory(SessionToken.CreateRandom)));
            await Assert.ThrowsAnyAsync<Exception>(() => stranger.PublishAsync(new MemoryStream(content), "Default", "Sales", CancellationToken.None));
        }
        finally
        {
            await dispatcher.StopAsync(CancellationToken.None);
        }
    }
}
