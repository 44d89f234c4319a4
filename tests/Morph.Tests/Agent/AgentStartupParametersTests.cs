using System;
using System.IO;
using System.Reflection;
using Morph.Agent.Helpers;
using Serilog.Events;
using Xunit;

namespace Morph.Tests.Agent;

// The agent reads the command line the server builds for it (RemoteComputingAgentBridge: "-Key value" pairs, the
// log level override until a time in the round-trip format, the log scopes joined by ';', an empty dispatcher SID).
public class AgentStartupParametersTests
{
    [Fact]
    public void The_command_line_of_the_server_gives_the_startup_parameters()
    {
        var agent = Guid.NewGuid();
        var dispatcher = Guid.NewGuid();
        var server = Guid.NewGuid();
        var till = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        string[] args =
        {
            "-AgentInstanceId", agent.ToString("D"), "-AgentDispatcherId", dispatcher.ToString("D"),
            "-ServerInstanceId", server.ToString("D"), "-agentname", "Worker A", "-logWcf", "true",
            "-logLevel", "Debug", "-logLevelTill", till.ToString("O"), "-logScopes", "RUN;AGNT", "-DispatcherSid", "",
        };

        var parameters = ParametersHelper.ExtractParameters(CmdParametersHelper.ParseParams(args));

        Assert.Equal((agent, dispatcher, server, "Worker A", ""), (parameters.AgentInstanceId, parameters.AgentDispatcherId, parameters.ServerInstanceId, parameters.AgentName, parameters.DispatcherSid));
        Assert.True(parameters.LoggingParameters.WcfForwardingEnabled);
        Assert.Equal(LogEventLevel.Debug, parameters.LoggingParameters.LogLevelOverride);
        Assert.Equal(till, parameters.LoggingParameters.LogOverrideTill?.ToUniversalTime());
        Assert.Equal(new[] { "RUN", "AGNT" }, parameters.LoggingParameters.EnabledLogScopes);
    }

    [Fact]
    public void A_missing_or_malformed_id_stops_the_start()
    {
        Assert.Throws<Exception>(() => ParametersHelper.ExtractParameters(CmdParametersHelper.ParseParams(
            new[] { "-AgentInstanceId", Guid.NewGuid().ToString(), "-AgentDispatcherId", Guid.NewGuid().ToString() })));
        Assert.Throws<Exception>(() => ParametersHelper.ExtractParameters(CmdParametersHelper.ParseParams(
            new[] { "-AgentInstanceId", "worker-1", "-AgentDispatcherId", Guid.NewGuid().ToString(), "-ServerInstanceId", Guid.NewGuid().ToString() })));
    }

    // The server starts the agent as a file of the name RemoteComputingAgentBridge gives it, in its own folder.
    [Fact]
    public void The_agent_is_built_under_the_name_the_server_starts_it_by()
    {
        var exe = (string)typeof(Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.RemoteComputingAgentBridge)
            .GetField("MorphAgentEXE", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        Assert.Equal(Path.GetFileNameWithoutExtension(exe), typeof(Morph.Agent.Startup).Assembly.GetName().Name);
    }
}
