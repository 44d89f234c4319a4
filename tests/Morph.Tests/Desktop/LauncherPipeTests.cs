using System;
using System.Threading.Tasks;
using Grpc.Core;
using GrpcDotNetNamedPipes;
using Morph.Wpf.Common.Launcher.Grpc;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop asks the launcher to queue a job the way 010 LauncherClient does: a LauncherControllerClient on a
// NamedPipeChannel, answered by the service the launcher binds on its NamedPipeServer.
public sealed class LauncherPipeTests
{
    private sealed class Service : LauncherController.LauncherControllerBase
    {
        public string? Added;

        public override Task<AddJobReply> AddJob(AddJobRequest request, ServerCallContext context)
        {
            Added = request.Path;
            return Task.FromResult(new AddJobReply { Ok = true });
        }
    }

    [Fact]
    public void An_AddJob_call_reaches_the_launcher_service_and_brings_back_its_reply()
    {
        string pipe = "LauncherController" + Guid.NewGuid().ToString("N");
        var service = new Service();
        using var server = new NamedPipeServer("Morph.Launcher.Grpc", pipe);
        LauncherController.BindService(server.ServiceBinder, service);
        server.Start();

        var client = new LauncherController.LauncherControllerClient(new NamedPipeChannel("Morph.Launcher.Grpc", pipe));
        Assert.True(client.AddJob(new AddJobRequest { Path = @"C:\jobs\sales.morph" }).Ok);
        Assert.Equal(@"C:\jobs\sales.morph", service.Added);

        // A call the service does not implement comes back as the status the server sets.
        var ex = Assert.Throws<RpcException>(() => client.ShowMainWindow(new Google.Protobuf.WellKnownTypes.Empty()));
        Assert.Equal(StatusCode.Unimplemented, ex.StatusCode);
    }
}
