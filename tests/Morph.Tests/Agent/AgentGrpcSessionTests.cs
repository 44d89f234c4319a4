// The agent's gRPC endpoint as 003 Program sets it up outside Windows (a Unix socket where .NET's named pipe
// client looks for the pipe "TordaNix.Worker.<agent id>", the session interceptor first), called by the server's
// own client pool (021 AgentsGrpcServicesProxyPool over 014 NamedPipeGrpcChannelFactory). The session comes from
// the agent's start exchange (003 AgentBootstrapService: the one-time code on stdin, sent to the dispatcher's
// 021 AgentAuthRpcController on its pipe).
using System;
using System.IO;
using Microsoft.Extensions.Options;
using System.Text;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Morph.Agent.Authentication;
using Morph.Agent.Services;
using Morph.Agent.Grpc.Interceptors;
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.Agent.RPCControllers;
using Morph.AgentContracts.Grpc.Channels;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.AgentSdk.RPCControllers;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using ProtoBuf.Grpc.Server;
using Xunit;

namespace Morph.Tests.Agent;

[Collection("Licensing service")]
public class AgentGrpcSessionTests
{
    private static async Task<WebApplication> StartAsync<TService>(string pipeName, Action<IServiceCollection> services) where TService : class
    {
        var builder = WebApplication.CreateBuilder();
        services(builder.Services);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenUnixSocket(
            Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName), listen => listen.Protocols = HttpProtocols.Http2));
        var app = builder.Build();
        app.MapGrpcService<TService>();
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task The_agent_refuses_a_call_without_its_session_and_takes_it_with_the_session_of_its_one_time_code()
    {
        var parameters = new AgentStartupParameters { AgentInstanceId = Guid.NewGuid(), AgentDispatcherId = Guid.NewGuid() };
        var serverSessions = new RemoteRemoteAgentsSessionManager(new DateTimeProvider());
        await using var dispatcher = await StartAsync<AgentAuthRpcController>($"TordaNix.Dispatcher.{parameters.AgentDispatcherId:D}.Main", s =>
        {
            s.AddSingleton<IRemoteRemoteAgentsSessionManager>(serverSessions);
            s.AddCodeFirstGrpc(options => options.Interceptors.Add<GrpcFaultMappingInterceptor>());
        });
        var agentSessions = new AgentSessionStore();
        await using var agent = await StartAsync<AgentIncomingStreamingRpcController>($"TordaNix.Worker.{parameters.AgentInstanceId:D}", s =>
        {
            s.AddSingleton<IAgentSessionValidator>(agentSessions);
            s.AddSingleton<AgentSessionValidationInterceptor>();
            s.AddSingleton<ICurrentAgentConfigurationService, AgentConfigurationService>();
            s.AddSingleton<ILicenseAgentProvider, LicenseAgentProvider>();
            s.AddScoped(sp => new AgentIncomingStreamingRpcController(sp.GetRequiredService<ILicenseAgentProvider>(), null, null));
            s.AddCodeFirstGrpc(options =>
            {
                options.Interceptors.Add<AgentSessionValidationInterceptor>();
                options.Interceptors.Add<GrpcFaultMappingInterceptor>();
            });
        });

        using var pool = new AgentsGrpcServicesProxyPool(new NamedPipeGrpcChannelFactory(), new GrpcFaultUnmappingInterceptor(), serverSessions);
        pool.Init(parameters.AgentInstanceId);
        var client = pool.Get<IAgentIncomingStreamingRPCController>();
        Task<InstallLicenseDataTransferResponseDto> UploadKey() => client.UploadLicenseStream(ChunkedStreamHelper.ChunkStreamAsync(
            new MemoryStream(Encoding.ASCII.GetBytes("not a licence key")),
            (data, metadata) => new LicenseUploadChunk { Data = data, Metadata = metadata },
            new LicenseUploadMetadata()));

        // The refusal may end the call while the client still sends its chunks: then it comes wrapped.
        var refused = await Assert.ThrowsAnyAsync<RpcException>(UploadKey);
        Assert.Equal(StatusCode.Unauthenticated, (refused.InnerException as RpcException ?? refused).StatusCode);

        // The agent's start: the server writes the one-time code to its stdin; the agent exchanges it for its session.
        Console.SetIn(new StringReader(serverSessions.CreateBootstrapOtp(parameters.AgentInstanceId) + Environment.NewLine));
        var options = Options.Create(parameters);
        using var dispatcherPool = new DispatcherGrpcServicesProxyPool(options, new NamedPipeGrpcChannelFactory(), new GrpcFaultUnmappingInterceptor(), agentSessions);
        Assert.True(await new AgentBootstrapService(agentSessions, dispatcherPool, options).ExchangeBootstrapAsync());
        var response = await UploadKey();

        // No key is made: the engine's licensing service refuses what it cannot read.
        Assert.False(response.IsValid);
        Assert.Contains("licence key", response.Message);
    }

    // A run on an agent keeps its shared memory on the server: the agent's shim (003 AgentSharedMemoryShim) calls the
    // dispatcher's 021 SharedMemoryRPCController on its pipe, which keeps the values in the server's store.
    [Fact]
    public async Task Shared_memory_remembered_and_incremented_on_an_agent_is_kept_by_the_dispatcher()
    {
        var parameters = new AgentStartupParameters { AgentInstanceId = Guid.NewGuid(), AgentDispatcherId = Guid.NewGuid() };
        var folder = Directory.CreateTempSubdirectory("morph-agent-memory").FullName;
        var repository = new DataConnectorRepository();
        repository.Create(Path.Combine(folder, "repo.sqlite"), "read-pw", "write-pw");
        var store = new LocalSharedMemoryService(LocalMutableStateProvider.ForSqliteRepository(repository, repository.CreateMutableStateEncryption()));
        await using (var dispatcher = await StartAsync<SharedMemoryRPCController>($"TordaNix.Dispatcher.{parameters.AgentDispatcherId:D}.SharedMemory", s =>
        {
            s.AddSingleton<ISharedMemoryShim>(store);
            s.AddCodeFirstGrpc(options => options.Interceptors.Add<GrpcFaultMappingInterceptor>());
        }))
        {
            var sessions = new AgentSessionStore();
            sessions.SetSession(Morph.AgentContracts.Authentication.SessionToken.CreateRandom());
            using var pool = new DispatcherGrpcServicesProxyPool(Options.Create(parameters), new NamedPipeGrpcChannelFactory(), new GrpcFaultUnmappingInterceptor(), sessions);
            var agent = new AgentSharedMemoryShim(pool);
            var none = FSharpOption<string>.None;

            await agent.Remember(none, "city", Cell.NewText("Oslo"), OverwriteBehavior.Overwrite, default);
            await agent.Increment(none, "visits", Cell.NewNumber(2m), MissingKeyBehavior.UseDefault, default);
            await agent.Increment(none, "visits", Cell.NewNumber(3m), MissingKeyBehavior.UseDefault, default);

            Assert.Equal(Cell.NewText("Oslo"), await store.Recall(none, "city", true, default));
            Assert.Equal(Cell.NewNumber(5m), await agent.Recall(none, "visits", true, default));
        }
        System.Data.SQLite.SQLiteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }
}
