// The in-process computing agent started where the server starts its agents (021 RunAsAccountsManager
// .StartAllAndWaitInitializationCompletedAsync): the orchestrator builds it through the bridge factory
// (InProcComputingAgentBridgeBuilder), takes the ready-to-initialize stage from its mailbox, hands the agent the
// server's configuration, licence key (an unlicensed server's: empty) and data types map and sets it running. The
// in-process agent shares the agent's own services, taken here from the agent's registrations (003 Startup). An agent
// whose initialization fails takes the computations on it with it (AgentStoppedEvent to the computations mailbox).
using System;
using System.Collections.Concurrent;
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
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Services;
using Xunit;
using ServerInstanceId = Morph.Agent.Services.ServerInstanceId;

namespace Morph.Tests.Server;

[Collection("Licensing service")]
public class InProcAgentStartTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("morph-inproc-agent").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private async Task<(IComputingAgent Agent, AgentsOrchestrator Orchestrator)> StartAsync(string dataTypesMap, ICanConsumeAsync<ComputationMessageBase> computations)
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
        var computationsMailbox = new ComputationsMailboxService(new EventBusPipe<MailboxServiceBase<ComputationMessageBase>>(bus));
        computationsMailbox.SetConsumer(computations);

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
        var provider = services.BuildServiceProvider();

        var orchestrator = new AgentsOrchestrator(
            new ComputingAgentBridgeFactory(new[] { ActivatorUtilities.CreateInstance<InProcComputingAgentBridgeBuilder>(provider) }),
            mailbox, computationsMailbox, new LeaseManager<IComputingAgent>(new TimerFactory(), new DateTimeProvider()), settings, paths,
            new DataTypesMapFile(dataTypesMap), DispatchProxy.Create<ICachedLicenseManager, NoKey>(), new TimerFactory(), new EventBusPipe<AgentsOrchestrator>(bus));
        var accounts = new RunAsAccountsManager(orchestrator, settings, mailbox, new ComputingAgentContextBuilderFactory(paths, settings),
            new RemoteRemoteAgentsSessionManager(new DateTimeProvider()), new EventBusPipe<RunAsAccountsManager>(bus));

        return (await accounts.StartAllAndWaitInitializationCompletedAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token), orchestrator);
    }

    [Fact]
    public async Task The_server_starts_the_in_process_agent_and_the_orchestrator_sets_it_running()
    {
        Morph.Engine.Licensing.LicensingService.CurrentService?.Value.Dispose();
        Morph.Engine.Licensing.LicensingService.CurrentService = null;

        var (agent, orchestrator) = await StartAsync("<DataTypesMaps version=\"1\" />", new Computations());

        Assert.Equal(InProcComputingAgentBridge.InstanceId, agent.AgentInstanceId);
        Assert.IsType<AgentStatus.Running>(agent.Status);
        Assert.True(orchestrator.TryFindAgent(InProcComputingAgentBridge.InstanceId, out var found));
        Assert.Same(agent, found);
        Assert.NotNull(agent.RunSessionsClient);
        // The agent got the server's licence key (none here): the engine's licensing service runs with it.
        Assert.NotNull(Morph.Engine.Licensing.LicensingService.CurrentService);
    }

    [Fact]
    public async Task An_agent_that_fails_its_initialization_takes_its_computations_with_it()
    {
        var computations = new Computations();

        var (agent, _) = await StartAsync("not a data types map", computations);

        Assert.IsType<AgentStatus.Failed>(agent.Status);
        Assert.True(computations.Messages.TryTake(out var message, TimeSpan.FromSeconds(30)));
        Assert.Equal(agent.AgentInstanceId, Assert.IsType<AgentStoppedEvent>(message).AgentInstanceId);
    }

    // A worker restarted under the same id (the in-process agent always has one) stays when the old one leaves.
    [Fact]
    public async Task The_agent_restarted_under_the_same_id_stays_when_the_old_one_is_removed()
    {
        var (old, orchestrator) = await StartAsync("<DataTypesMaps version=\"1\" />", new Computations());
        var fileSystem = new FileSystem();
        var settings = new SettingsManager(fileSystem, Path.Combine(_root, "settings.xml"),
            new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator()),
            new SystemFolderProvider(fileSystem, _root));

        var restarted = orchestrator.StartAgent(new ComputingAgentContextBuilderFactory(new SystemPathResolver(fileSystem, _root, _root), settings)
            .BuildAgentTypeConfiguration(new InProcRunAsAccountSettings()));
        orchestrator.MarkForRemoval(old);

        Assert.NotSame(old, restarted);
        Assert.True(orchestrator.TryFindAgent(InProcComputingAgentBridge.InstanceId, out var found));
        Assert.Same(restarted, found);
    }

    private sealed class Computations : ICanConsumeAsync<ComputationMessageBase>
    {
        public BlockingCollection<ComputationMessageBase> Messages { get; } = new();

        public Task HandleAsync(ComputationMessageBase value)
        {
            Messages.Add(value);
            return Task.CompletedTask;
        }

        public Task HandleException(ComputationMessageBase value, Exception ex) => Task.CompletedTask;
    }

    // The server's data types map as it reads it from its configuration folder.
    private sealed class DataTypesMapFile(string content) : ICachedDatatypesMap
    {
        public Stream GetContent() => new MemoryStream(Encoding.UTF8.GetBytes(content));

        public void Initialize() { }
    }

    // The server's licence manager of an unlicensed server: its key content is empty.
    public class NoKey : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == nameof(ICachedLicenseManager.GetLicenseContent) ? new MemoryStream() : null;
    }
}
