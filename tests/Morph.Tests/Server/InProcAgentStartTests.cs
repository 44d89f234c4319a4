// The in-process computing agent started where the server starts its agents (021 RunAsAccountsManager
// .StartAllAndWaitInitializationCompletedAsync): the orchestrator builds it through the bridge factory
// (InProcComputingAgentBridgeBuilder), takes the ready-to-initialize stage from its mailbox, hands the agent
// the server's configuration and data types map and sets it running. The in-process agent shares the agent's
// own services, taken here from the agent's registrations (003 Startup).
using System;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Agent;
using Morph.Agent.FastLine;
using Morph.Agent.Model;
using Morph.AgentContracts.FastLine.Client;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;
using ServerInstanceId = Morph.Agent.Services.ServerInstanceId;

namespace Morph.Tests.Server;

public class InProcAgentStartTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("morph-inproc-agent").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task The_server_starts_the_in_process_agent_and_the_orchestrator_sets_it_running()
    {
        var fileSystem = new FileSystem();
        var logger = DispatchProxy.Create<IServerLogger, Nothing>();
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), logger, new EventIdSequenceGenerator());
        var settingsFile = Path.Combine(_root, "settings.xml");
        new ServerSettings(_root).ToXml().Save(settingsFile);
        var folders = new SystemFolderProvider(fileSystem, _root);
        var settings = new SettingsManager(fileSystem, settingsFile, bus, folders);
        var paths = new SystemPathResolver(fileSystem, _root, _root);
        var mailbox = new AgentsOrchestratorMailBox(new EventBusPipe<MailboxServiceBase<AgentEvent>>(bus));

        var services = new ServiceCollection();
        services.AddLogging();
        new Startup().ConfigureServices(services);
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new AgentStartupParameters()));
        services.AddSingleton<IServerInstanceId>(new ServerInstanceId(Guid.NewGuid()));
        services.AddSingleton<IFastLineClientFactory>(sp => new FastLineClientFactory(() => default));
        services.AddSingleton<IDispatcherFastLineService, DispatcherFastLineService>();
        services.AddSingleton<ISystemFolderProvider>(folders);
        services.AddSingleton(logger);
        services.AddSingleton<IServiceAccountResolver, ServiceAccountResolver>();
        services.AddSingleton<IAgentsOrchestratorMailBox>(mailbox);
        services.AddSingleton<IProgress<RunSessionEvent>, InProcAgentRunSessionProgress>();
        using var provider = services.BuildServiceProvider();

        var orchestrator = new AgentsOrchestrator(
            new ComputingAgentBridgeFactory(new[] { ActivatorUtilities.CreateInstance<InProcComputingAgentBridgeBuilder>(provider) }),
            mailbox, new ComputationsMailboxService(new EventBusPipe<MailboxServiceBase<ComputationMessageBase>>(bus)),
            new LeaseManager<IComputingAgent>(new TimerFactory(), new DateTimeProvider()), settings, paths, new DataTypesMapFile(),
            new TimerFactory(), new EventBusPipe<AgentsOrchestrator>(bus));
        var accounts = new RunAsAccountsManager(orchestrator, settings, mailbox, new ComputingAgentContextBuilderFactory(paths, settings),
            new RemoteRemoteAgentsSessionManager(new DateTimeProvider()), new EventBusPipe<RunAsAccountsManager>(bus));

        var agent = await accounts.StartAllAndWaitInitializationCompletedAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        Assert.Equal(InProcComputingAgentBridge.InstanceId, agent.AgentInstanceId);
        Assert.IsType<AgentStatus.Running>(agent.Status);
        Assert.True(orchestrator.TryFindAgent(InProcComputingAgentBridge.InstanceId, out var found));
        Assert.Same(agent, found);
        Assert.NotNull(agent.RunSessionsClient);
    }

    // The server's data types map as it reads it from its configuration folder.
    private sealed class DataTypesMapFile : ICachedDatatypesMap
    {
        public Stream GetContent() => new MemoryStream(Encoding.UTF8.GetBytes("<DataTypesMaps version=\"1\" />"));

        public void Initialize() { }
    }

    public class Nothing : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }
}
