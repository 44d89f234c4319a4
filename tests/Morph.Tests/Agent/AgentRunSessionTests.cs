// A run session started from the server's side (021 RunSessionsRemoteClient over the agent pool) through the agent's
// AgentRpcController, the agent built from 003 Startup and listening as Program sets it up outside Windows. What the
// agent calls back is hosted on the dispatcher's pipes (DispatcherGrpcServicesProxyPool names them): its start
// exchange (AgentAuthRpcController), the run session reporting (AgentDispatcherRunSessionReporting, into the
// orchestrator's mailbox) and the repository the run asks for; the dispatcher's repository controller
// (MutableStateRPCController) is out of the build, so a space without connectors answers in its place.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Agent;
using Morph.Agent.Authentication;
using Morph.Agent.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.Agent.Grpc.Interceptors;
using Morph.Agent.Model;
using Morph.Agent.RPCControllers;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.Grpc.Channels;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCModels.MutableState;
using Morph.AgentContracts.RPCModels.Repository;
using Morph.Engine;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.AgentSdk.RPCControllers;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Server;
using Xunit;
using ServerInstanceId = Morph.Agent.Services.ServerInstanceId;

namespace Morph.Tests.Agent;

[Collection("Licensing service")]
public class AgentRunSessionTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-agent-run").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static async Task<WebApplication> StartAsync(string[] pipeNames, Action<IServiceCollection> services, Action<WebApplication> map)
    {
        var builder = WebApplication.CreateBuilder();
        services(builder.Services);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (var pipeName in pipeNames)
                kestrel.ListenUnixSocket(Program.UnixPipePath(pipeName), listen => listen.Protocols = HttpProtocols.Http2);
        });
        var app = builder.Build();
        map(app);
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task A_project_started_through_the_rpc_controller_reports_the_licence_refusal_back_to_the_dispatcher()
    {
        var parameters = new AgentStartupParameters { AgentInstanceId = Guid.NewGuid(), AgentDispatcherId = Guid.NewGuid(), ServerInstanceId = Guid.NewGuid() };
        var serverSessions = new RemoteRemoteAgentsSessionManager(new DateTimeProvider());
        var mailbox = new AgentsOrchestratorMailBox(new EventBusPipe<MailboxServiceBase<AgentEvent>>(
            new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator())));
        var reported = new BlockingCollection<AgentEvent>();
        mailbox.SetConsumer(new Consumer(reported));
        string dispatcherPipe = $"TordaNix.Dispatcher.{parameters.AgentDispatcherId:D}.";
        await using var dispatcher = await StartAsync(new[] { dispatcherPipe + "Main", dispatcherPipe + "RunSessionReporting", dispatcherPipe + "MutableState" }, s =>
        {
            s.AddSingleton<IRemoteRemoteAgentsSessionManager>(serverSessions);
            s.AddSingleton<IRemoteAgentsSessions>(serverSessions);
            s.AddSingleton<IAgentsOrchestratorMailBox>(mailbox);
            s.AddCodeFirstGrpc(options =>
            {
                options.Interceptors.Add<AgentIdContextInterceptor>();
                options.Interceptors.Add<GrpcFaultMappingInterceptor>();
            });
        }, app =>
        {
            app.MapGrpcService<AgentAuthRpcController>();
            app.MapGrpcService<AgentDispatcherRunSessionReporting>();
            app.MapGrpcService<SpaceWithoutConnectors>();
        });
        string agentPipe = $"TordaNix.Worker.{parameters.AgentInstanceId:D}";
        await using var agent = await StartAsync(new[] { agentPipe, agentPipe + ".Streaming" }, s =>
        {
            new Startup().ConfigureServices(s);
            s.AddSingleton(Microsoft.Extensions.Options.Options.Create(parameters));
            s.AddSingleton<IServerInstanceId>(new ServerInstanceId(parameters.ServerInstanceId));
            s.AddSingleton<IFastLineClientFactory>(sp => new FastLineClientFactory(() => sp.GetRequiredService<IAgentSessionProvider>().SessionToken));
            s.AddSingleton<IDispatcherFastLineService, DispatcherFastLineService>();
            s.AddCodeFirstGrpc(options =>
            {
                options.Interceptors.Add<AgentSessionValidationInterceptor>();
                options.Interceptors.Add<GrpcFaultMappingInterceptor>();
            });
        }, app =>
        {
            app.MapGrpcService<AgentRpcController>();
            app.MapGrpcService<AgentIncomingStreamingRpcController>();
        });

        // The agent's start: the one-time code on its stdin, exchanged for its session at the dispatcher.
        Console.SetIn(new StringReader(serverSessions.CreateBootstrapOtp(parameters.AgentInstanceId) + Environment.NewLine));
        Assert.True(await agent.Services.GetRequiredService<IAgentBootstrapService>().ExchangeBootstrapAsync());

        // The server initializes the agent and hands it the data types map and the licence it holds: none (no key is made).
        using var pool = new AgentsGrpcServicesProxyPool(new NamedPipeGrpcChannelFactory(), new GrpcFaultUnmappingInterceptor(), serverSessions);
        pool.Init(parameters.AgentInstanceId);
        var management = new AgentManagement(pool);
        await management.Configure(new AgentConfiguration("server", _folder));
        await management.UploadDataTypesMap(new MemoryStream(Encoding.UTF8.GetBytes("<DataTypesMaps version=\"1\" />")));
        Assert.False((await management.LicenseInstall(new MemoryStream(Encoding.ASCII.GetBytes("not a licence key")))).IsValid);

        string projectFile = Path.Combine(_folder, "small" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(projectFile);
        const string computationId = "web-task-1";
        var options = new RunSessionOptions("Default", false, RunSessionTimeLimit.NoLimit, DiagnosticLog.Disabled, FSharpOption<string>.None,
            Morph.Engine.RunSession.RunSessionExpectedResult.NoResult,
            new RepositoryCachingDetails(DateTime.UtcNow, _folder, "Default", RepositoryCachingScopeKind.SharedOnly, FSharpOption<string>.None),
            true, StartupModule.Default(), null, null, null, RunSessionResultOutput.DevNull,
            new InvocatorDetails("admin", "admin", InitiatorContextDescriptor.FromComputationId(computationId)));
        var started = await new RunSessionsRemoteClient(pool).Start(new RunSessionStartRequest(
            new ProjectReference.LocalFile(projectFile), Array.Empty<Morph.Engine.RunSession.AssignedParameter>(), UploadRunSessionContext.Empty, options, computationId));
        Assert.Equal(computationId, started.Tag);

        Assert.True(reported.TryTake(out var report, TimeSpan.FromSeconds(60)));
        var runSessionReport = Assert.IsType<AgentRunSessionReportEvent>(report);
        Assert.Equal(parameters.AgentInstanceId, runSessionReport.AgentInstanceId);
        var startFailed = Assert.IsType<RunSessionEvent.StartFailed>(runSessionReport.RunSessionEvent);
        Assert.Equal(computationId, startFailed.ComputationId);
        var failure = Assert.IsType<StartFailedReason.Failure>(startFailed.Reason);
        // The engine asks the licensing service before anything is built: the key the server handed on is refused.
        Assert.StartsWith("The licence key file does not hold a readable licence key.", Assert.Single(failure.Errors).Message);
    }

    private sealed class Consumer(BlockingCollection<AgentEvent> events) : ICanConsumeAsync<AgentEvent>
    {
        public Task HandleAsync(AgentEvent value)
        {
            events.Add(value);
            return Task.CompletedTask;
        }

        public Task HandleException(AgentEvent value, Exception ex) => Task.CompletedTask;
    }

    // The repository of the space, as the dispatcher answers it: no shared connectors.
    public sealed class SpaceWithoutConnectors : IMutableStateRPCController
    {
        public Task<GetRepositoryConnectorsListResponseDto> GetRepositoryConnectors(GetRepositoryConnectorsListRequestDto request, CallContext context = default) =>
            Task.FromResult(new GetRepositoryConnectorsListResponseDto { RepositoryToken = request.RepositoryToken });

        public Task<MutableStateDto> GetMutableState(GetMutableStateRequestDto request, CallContext context = default) => throw new NotSupportedException();
        public Task<MutableStateDto> SetMutableState(SetMutableStateRequestDto request, CallContext context = default) => throw new NotSupportedException();
        public Task<DeleteMutableStateResponseDto> DeleteMutableState(DeleteMutableStateRequestDto request, CallContext context = default) => throw new NotSupportedException();
        public Task<DeleteMutableStateResponseDto> DeleteMutableStates(DeleteMutableStatesRequestDto request, CallContext context = default) => throw new NotSupportedException();
        public Task<MutableStateKeyListDto> ListRecords(ListRecordsRequestDto request, CallContext context = default) => throw new NotSupportedException();
        public Task<MutableStateSnapshotDto> GetMutableStateSnapshot(GetMutableStateSnapshotRequestDto request, CallContext context = default) => throw new NotSupportedException();
    }
}
