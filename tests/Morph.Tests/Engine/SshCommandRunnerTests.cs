using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Algorithms;
using Microsoft.DevTunnels.Ssh.Messages;
using Microsoft.DevTunnels.Ssh.Tcp;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Xunit;
using static Morph.Tests.Engine.ConnectorRunnerTests;

namespace Morph.Tests.Engine;

// The SSH command of the dispatch against an SSH server on 127.0.0.1 (the DevTunnels SSH library's server).
public class SshCommandRunnerTests
{
    // The driver signs in with the connector's login and password, sends the commands (parameters put in, a closing
    // newline added) as one exec request, and the run gives the captured output a line per row in OUT.
    [Fact]
    public async Task Ssh_command_runs_the_commands_and_gives_the_output_lines()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        using var server = new SshServer(SshSessionConfiguration.Default, new System.Diagnostics.TraceSource("ssh"));
        server.Credentials = new SshServerCredentials(SshAlgorithms.PublicKey.ECDsaSha2Nistp384.GenerateKeyPair());
        server.SessionAuthenticating += (_, e) =>
        {
            if ((e.Username, e.Password) == ("etl", "secret")) e.AuthenticationTask = Task.FromResult(new ClaimsPrincipal());
        };
        var sent = new TaskCompletionSource<string>();
        server.ChannelOpening += (_, e) => e.Channel.Request += (_, r) =>
        {
            if (r.RequestType != "exec") return;
            sent.TrySetResult(r.Request.ConvertTo<CommandRequestMessage>().Command);
            r.IsAuthorized = true;
            r.ResponseContinuation = async _ =>
            {
                await e.Channel.SendAsync(Microsoft.DevTunnels.Ssh.Buffer.From(Encoding.UTF8.GetBytes("loaded 3\ndone\n")), default);
                await e.Channel.CloseAsync(0u, default);
            };
        };
        _ = server.AcceptSessionsAsync(port, IPAddress.Loopback);
        var ssh = new SshCommandAction { Commands = "./load.sh\r\necho done", CaptureOutput = true };
        var context = Place(ssh, ssh, new SshDataConnector { Host = "127.0.0.1", Port = port, Login = "etl", AllowPassword = true, Password = "secret" });

        var result = await Task.Run(() => DispatchedRunnerTests.Dispatch(ssh, context));

        Assert.Equal("./load.sh\necho done\n", await sent.Task);
        Assert.Equal(new[] { "OUT", "ERROR" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { "loaded 3", "done" }, Enumerable.Range(0, result.Fields[0].Length).Select(i => result.Fields[0][i].Content));
    }
}
