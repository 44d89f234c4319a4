/*
 * Starts the agent as a web host that serves gRPC over HTTP/2 on two local pipes. It parses the
 * command-line parameters, registers them with the session-checking and fault-mapping gRPC setup
 * and the FastLine upload and download handlers, and points Kestrel at pipes named after the agent
 * instance id. Then it maps three gRPC controllers and runs until the host stops. On Windows the
 * pipes are real named pipes guarded by a security descriptor built from the dispatcher SID;
 * elsewhere they are Unix domain sockets. A startup or run failure is printed and then rethrown.
 */
using System;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Transport.NamedPipes;
using Microsoft.Extensions.DependencyInjection;
using Morph.Agent.Authentication;
using Morph.Agent.FastLine;
using Morph.Agent.Helpers;
using Morph.Agent.Grpc.Interceptors;
using Morph.Agent.Model;
using Morph.Agent.RPCControllers;
using Morph.Agent.Security;
using Morph.Agent.Services;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.AgentContracts.Grpc.Interceptors;
using Morph.Server.FSLogic.Models;
using ProtoBuf.Grpc.Server;
using ServerInstanceId = Morph.Agent.Services.ServerInstanceId;

namespace Morph.Agent;

internal class Program
{
    private static async Task Main(string[] args)
    {
        try
        {
            // Hooked up before anything else so that a failure while parsing parameters is also
            // reported; the handler only gets a service provider later, after Build.
            AppDomain.CurrentDomain.UnhandledException += WorkerUnhandledExceptionHandler.Worker_UnhandledException;

            var parameters = CmdParametersHelper.ParseParams(args);
            AgentStartupParameters startupParameters = ParametersHelper.ExtractParameters(parameters);
            
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            
            Startup startup = new Startup();
            startup.ConfigureServices(builder.Services);
            
            // Options.Create wraps the already-parsed parameters, so services can depend on
            // IOptions<AgentStartupParameters> without any configuration binding.
            builder.Services.AddSingleton<Microsoft.Extensions.Options.IOptions<AgentStartupParameters>>(_ =>
                Microsoft.Extensions.Options.Options.Create(startupParameters));

            builder.Services.AddSingleton<IServerInstanceId>(_ => new ServerInstanceId(startupParameters.ServerInstanceId));
            builder.Services
                .AddCodeFirstGrpc(options =>
                {
                    options.ResponseCompressionLevel = System.IO.Compression.CompressionLevel.NoCompression;
                    options.Interceptors.Add<AgentSessionValidationInterceptor>();
                    options.Interceptors.Add<GrpcFaultMappingInterceptor>();
                });
            builder.Services.AddHostedService<AgentInitializationHostedService>();
            
            // FastLine services
            builder.Services.AddSingleton<IFastLineUploadHandler, FileUploadHandler>();
            // Both upload handlers stay registered: resolving IEnumerable<IFastLineUploadHandler>
            // yields both, while a single IFastLineUploadHandler resolves to this later
            // BenchmarkUploadHandler.
            builder.Services.AddSingleton<IFastLineUploadHandler, BenchmarkUploadHandler>();
            builder.Services.AddSingleton<IFastLineDownloadHandler, FileDownloadHandler>();
            builder.Services.AddHostedService<FastLineHostedService>();
            
            // The delegate reads the session token each time it is called, not once here, so the
            // factory sees whatever token the session provider holds at that moment.
            builder.Services.AddSingleton<IFastLineClientFactory>(sp =>
                new FastLineClientFactory(() => sp.GetRequiredService<IAgentSessionProvider>().SessionToken));
            
            builder.Services.AddSingleton<IDispatcherFastLineService, DispatcherFastLineService>();

            if (OperatingSystem.IsWindows())
            {
                builder.WebHost.UseNamedPipes(o =>
                {
                    // Access is not limited to the current user; who may connect is decided by the
                    // PipeSecurity built on the next line.
                    o.CurrentUserOnly = false;
                    o.PipeSecurity = PipeSecurityHelper.CreateStandardPipeSecurity(
                        dispatcherSid: startupParameters.DispatcherSid,
                        agentInstanceId: startupParameters.AgentInstanceId);
                });
            }

            // Format "D" is the hyphenated 36-character form, so the two pipes are
            // "TordaNix.Worker.<guid>" and the same name with ".Streaming" appended.
            string agentGuid = startupParameters.AgentInstanceId.ToString("D");
            string mainPipeName = "TordaNix.Worker." + agentGuid;
            string streamingPipeName = "TordaNix.Worker." + agentGuid + ".Streaming";

            builder.WebHost.ConfigureKestrel(kestrelOptions =>
            {
                if (OperatingSystem.IsWindows())
                {
                    kestrelOptions.ListenNamedPipe(mainPipeName, pipe =>
                    {
                        // HTTP/2 only, which the gRPC services need.
                        pipe.Protocols = HttpProtocols.Http2;
                    });
                    
                    kestrelOptions.ListenNamedPipe(streamingPipeName, pipe =>
                    {
                        pipe.Protocols = HttpProtocols.Http2;
                    });
                }
                else
                {
                    // Kestrel has no named-pipe transport here. Each pipe is a Unix domain socket
                    // at the path where .NET's NamedPipeClientStream looks for a pipe of that name
                    // on this system, so the dispatcher's clients reach it by the same pipe name.
                    kestrelOptions.ListenUnixSocket(UnixPipePath(mainPipeName), pipe => pipe.Protocols = HttpProtocols.Http2);
                    kestrelOptions.ListenUnixSocket(UnixPipePath(streamingPipeName), pipe => pipe.Protocols = HttpProtocols.Http2);
                }
                
                // HTTP/2 flow control: initial stream window 4 MB, connection window 32 MB.
                kestrelOptions.Limits.Http2.InitialStreamWindowSize = 4 * 1024 * 1024;
                // The connection window is eight times the stream window, so up to eight streams
                // can each use their whole 4 MB window at the same time.
                kestrelOptions.Limits.Http2.InitialConnectionWindowSize = 32 * 1024 * 1024;
                // 200,000,000,000 bytes, in place of Kestrel's much smaller default limit, so
                // large uploads can be sent in one request body.
                kestrelOptions.Limits.MaxRequestBodySize = 200_000_000_000; // 200 GB
            });

            WebApplication app = builder.Build();
            // Can only run after Build, because app.Services does not exist before it.
            WorkerUnhandledExceptionHandler.SetServiceProvider(app.Services);
            
            app.MapGrpcService<AgentRpcController>();
            app.MapGrpcService<AgentIncomingStreamingRpcController>();
            app.MapGrpcService<AgentBenchmarkRpcController>();

            Console.WriteLine($"Agent {startupParameters.AgentInstanceId:D} starting...");
            Console.WriteLine($"Main pipe: {mainPipeName}");
            Console.WriteLine($"Streaming pipe: {streamingPipeName}");

            // Returns only when the host shuts down.
            await app.RunAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Fatal error: {ex}");
            // A bare throw keeps the original stack trace, and the process still ends with the
            // failure after the message is printed.
            throw;
        }
    }

    /// <summary>
    /// The socket that stands for the named pipe <paramref name="pipeName"/> outside Windows: .NET's
    /// named pipes there are Unix domain sockets named CoreFxPipe_ + the pipe name in the temp folder.
    /// </summary>
    internal static string UnixPipePath(string pipeName) =>
        Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
}
