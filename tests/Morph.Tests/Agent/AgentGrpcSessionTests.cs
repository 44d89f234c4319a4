// The agent's gRPC endpoint as 003 Program sets it up outside Windows (a Unix socket where .NET's named pipe
// client looks for the pipe "TordaNix.Worker.<agent id>", the session interceptor first), called by the server's
// own client pool (021 AgentsGrpcServicesProxyPool over 014 NamedPipeGrpcChannelFactory) with the session the
// server's session manager gives for the one-time code. Program itself waits on 023 types (README).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Morph.Agent.Authentication;
using Morph.Agent.Grpc.Interceptors;
using Morph.Agent.RPCControllers;
using Morph.AgentContracts.Grpc.Channels;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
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
    [Fact]
    public async Task The_agent_refuses_a_call_without_its_session_and_takes_it_with_the_session_of_the_one_time_code()
    {
        var agentId = Guid.NewGuid();
        var agentSessions = new AgentSessionStore();
        var socket = Path.Combine(Path.GetTempPath(), "CoreFxPipe_TordaNix.Worker." + agentId.ToString("D"));
        var builder = WebApplication.CreateBuilder();
        builder.Services.AddSingleton<IAgentSessionValidator>(agentSessions);
        builder.Services.AddSingleton<AgentSessionValidationInterceptor>();
        builder.Services.AddSingleton<ICurrentAgentConfigurationService, AgentConfigurationService>();
        builder.Services.AddSingleton<ILicenseAgentProvider, LicenseAgentProvider>();
        builder.Services.AddScoped(sp => new AgentIncomingStreamingRpcController(sp.GetRequiredService<ILicenseAgentProvider>(), null, null));
        builder.Services.AddCodeFirstGrpc(options =>
        {
            options.Interceptors.Add<AgentSessionValidationInterceptor>();
            options.Interceptors.Add<GrpcFaultMappingInterceptor>();
        });
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenUnixSocket(socket, listen => listen.Protocols = HttpProtocols.Http2));
        await using var app = builder.Build();
        app.MapGrpcService<AgentIncomingStreamingRpcController>();
        await app.StartAsync();

        var serverSessions = new RemoteRemoteAgentsSessionManager(new DateTimeProvider());
        using var pool = new AgentsGrpcServicesProxyPool(new NamedPipeGrpcChannelFactory(), new GrpcFaultUnmappingInterceptor(), serverSessions);
        pool.Init(agentId);
        var client = pool.Get<IAgentIncomingStreamingRPCController>();
        Task<InstallLicenseDataTransferResponseDto> UploadKey() => client.UploadLicenseStream(ChunkedStreamHelper.ChunkStreamAsync(
            new MemoryStream(Encoding.ASCII.GetBytes("not a licence key")),
            (data, metadata) => new LicenseUploadChunk { Data = data, Metadata = metadata },
            new LicenseUploadMetadata()));

        var refused = await Assert.ThrowsAsync<RpcException>(UploadKey);
        Assert.Equal(StatusCode.Unauthenticated, refused.StatusCode);

        // The exchange the agent makes at its start: the code the server wrote to its stdin for the session.
        Assert.True(serverSessions.TryExchangeBootstrap(agentId, serverSessions.CreateBootstrapOtp(agentId), out var token));
        agentSessions.SetSession(token);
        var response = await UploadKey();

        // No key is made: the engine's licensing service refuses what it cannot read.
        Assert.False(response.IsValid);
        Assert.Contains("licence key", response.Message);
        await app.StopAsync();
        File.Delete(socket);
    }
}
