using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Morph.Agent.Model;
using Morph.Agent.Services;
using Morph.AgentContracts.FastLine.Client;
using Morph.Server.BusinessLogic.AgentSdk.Model;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using Xunit;
using AgentFastLine = Morph.Agent.FastLine.DispatcherFastLineService;

namespace Morph.Tests.Server.WebConsole;

// The started program listens on the FastLine pipe of its dispatcher: an agent with a session the program gave it
// uploads a run session result there (as 003 publishes it), and the program's result manager keeps it under the ticket
// the agent gets back. A part of a streamed response the agent pushes goes to the output mailbox of its id.
public class WebConsoleDispatcherFastLineTests
{
    [Fact]
    public async Task An_agent_uploads_a_result_to_the_started_program()
    {
        using var factory = WebConsoleSignInTests.Server();
        var services = factory.Services;
        var sessions = services.GetRequiredService<IRemoteRemoteAgentsSessionManager>();
        var agentId = Guid.NewGuid();
        Assert.True(sessions.TryExchangeBootstrap(agentId, sessions.CreateBootstrapOtp(agentId), out var session));
        var agent = Options.Create(new AgentStartupParameters
            { AgentInstanceId = agentId, AgentDispatcherId = services.GetRequiredService<AgentDispatcherConfiguration>().AgentDispathcherId });
        var content = Encoding.UTF8.GetBytes("region;sales\nnorth;12");

        var ticket = await new RemoteRunSessionResultPublishingService(null!, new AgentFastLine(agent, new FastLineClientFactory(() => session)))
            .PublishAsync(new MemoryStream(content), "Default", "Sales", CancellationToken.None);

        using var container = await services.GetRequiredService<IResultManagerService>()
            .GetResult(new InitiatorContext(null, null, null, null, null, null, null), ticket.TicketContent, "default", CancellationToken.None);
        var read = new MemoryStream();
        await container.ResultStream.CopyToAsync(read);
        Assert.Equal(content, read.ToArray());
    }

    [Fact]
    public async Task A_part_of_a_streamed_response_reaches_the_output_mailbox_of_its_id()
    {
        using var factory = WebConsoleSignInTests.Server();
        var services = factory.Services;
        var sessions = services.GetRequiredService<IRemoteRemoteAgentsSessionManager>();
        var agentId = Guid.NewGuid();
        Assert.True(sessions.TryExchangeBootstrap(agentId, sessions.CreateBootstrapOtp(agentId), out var session));
        var agent = Options.Create(new AgentStartupParameters
            { AgentInstanceId = agentId, AgentDispatcherId = services.GetRequiredService<AgentDispatcherConfiguration>().AgentDispathcherId });
        var mailbox = services.GetRequiredService<IRunSessionOutputStreamsStorage>().CreateMailbox();
        var content = Encoding.UTF8.GetBytes("{\"region\":\"north\"}");
        var reading = Task.Run(async () =>
        {
            using var output = await mailbox.GetOutputStream(CancellationToken.None);
            var read = new MemoryStream();
            await output.Object.CopyToAsync(read);
            return read.ToArray();
        });

        await new RemoteRunSessionResultPublishingService(null!, new AgentFastLine(agent, new FastLineClientFactory(() => session)))
            .SavePartialData(new MemoryStream(content), mailbox.OutputStreamId, CancellationToken.None);

        Assert.Equal(content, await reading.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
