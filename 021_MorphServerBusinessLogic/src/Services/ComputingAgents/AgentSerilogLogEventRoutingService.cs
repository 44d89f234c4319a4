using System.Text;
using Morph.AgentContracts.RPCModels.LogEvents;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

/// <summary>
/// Writes the Serilog log events the agents send (over the dispatcher's logging endpoint, or from the in-process
/// agent's sink) into the server log, each line marked with the agent it came from. The events are queued and
/// written one after another by the mailbox's consumer, so the agent's call never waits on the log.
/// </summary>
public sealed class AgentSerilogLogEventRoutingService
    : IAgentSerilogLogEventRoutingService, ICanConsumeAsync<AgentMessageEnvelope<SerilogLogEventDto>>
{
    private readonly IMailboxQueue<AgentMessageEnvelope<SerilogLogEventDto>> _queue;
    private readonly IServerLogger _serverLogger;

    public AgentSerilogLogEventRoutingService(
        IMailboxQueue<AgentMessageEnvelope<SerilogLogEventDto>> queue,
        IServerLogger serverLogger)
    {
        _queue = queue;
        _serverLogger = serverLogger;
        _queue.SetConsumer(this);
    }

    /// <inheritdoc />
    public void Enqueue(AgentMessageEnvelope<SerilogLogEventDto> messageEnvelope)
    {
        _queue.Enqueue(messageEnvelope);
    }

    public Task HandleAsync(AgentMessageEnvelope<SerilogLogEventDto> value)
    {
        var logEvent = value.Message;
        // The agent's name where the orchestrator knows the agent, its instance id otherwise.
        var agentName = value.Agent is { } agent ? agent.Value.DisplayName : value.AgentInstanceId.ToString();

        var text = new StringBuilder();
        text.Append('[').Append(agentName).Append("] ").Append(logEvent.RenderedMessage);
        for (var exception = logEvent.Exception; exception != null; exception = exception.InnerException)
        {
            text.AppendLine();
            text.Append(exception.ExceptionType).Append(": ").Append(exception.Message);
        }

        _serverLogger.Log(ToLogLevel(logEvent.LogEventLevel), text.ToString());
        return Task.CompletedTask;
    }

    public Task HandleException(AgentMessageEnvelope<SerilogLogEventDto> value, Exception ex)
    {
        _serverLogger.LogException(ex, $"Unable to write a log event of the agent {value.AgentInstanceId}.");
        return Task.CompletedTask;
    }

    // The levels as the server's debug sink maps Serilog's: Fatal is written as Error.
    private static LogLevel ToLogLevel(LogEventLevelDto level) => level switch
    {
        LogEventLevelDto.Verbose => LogLevel.Verbose,
        LogEventLevelDto.Debug => LogLevel.Debug,
        LogEventLevelDto.Information => LogLevel.NewRegular(LogDomainType.Info),
        LogEventLevelDto.Warning => LogLevel.Warning,
        LogEventLevelDto.Error => LogLevel.Error,
        LogEventLevelDto.Fatal => LogLevel.Error,
        _ => LogLevel.Verbose
    };
}
