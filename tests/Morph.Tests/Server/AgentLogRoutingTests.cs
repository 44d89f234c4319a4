using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
using Morph.AgentContracts.Grpc.Context;
using Morph.AgentContracts.RPCModels.LogEvents;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.AgentSdk.RPCControllers;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;
using Xunit;

namespace Morph.Tests.Server;

// A log event an agent reports over the dispatcher's logging endpoint reaches the server log, at its level, marked
// with the agent, with its exception below it.
public class AgentLogRoutingTests
{
    public class LogCapture : DispatchProxy
    {
        public static readonly BlockingCollection<(LogLevel Level, string Text)> Lines = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == nameof(IServerLogger.Log))
                Lines.Add(((LogLevel)args[0], (string)args[1]));
            return null;
        }
    }

    public class NoAgents : DispatchProxy
    {
        // TryFindAgent: the orchestrator knows no agent.
        protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.ReturnType == typeof(bool) ? false : null;
    }

    [Fact]
    public async Task Agent_log_event_is_written_to_the_server_log()
    {
        var routing = new AgentSerilogLogEventRoutingService(
            new MailboxServiceGeneric<AgentMessageEnvelope<SerilogLogEventDto>>(null),
            DispatchProxy.Create<IServerLogger, LogCapture>());
        var controller = new AgentLoggingRPCController(DispatchProxy.Create<IAgentsOrchestrator, NoAgents>(), routing);
        var agentId = Guid.NewGuid();

        AgentContextAccessor.CurrentAgentId = agentId;
        await controller.ReportLogEvent(new SerilogLogEventDto
        {
            LogEventLevel = LogEventLevelDto.Warning,
            RenderedMessage = "Disk almost full",
            Exception = new ExceptionDataDto { ExceptionType = "System.IO.IOException", Message = "No space left" },
        });

        Assert.True(LogCapture.Lines.TryTake(out var line, TimeSpan.FromSeconds(5)));
        Assert.Equal(LogLevel.Warning, line.Level);
        Assert.Equal($"[{agentId}] Disk almost full{Environment.NewLine}System.IO.IOException: No space left", line.Text);
    }
}
