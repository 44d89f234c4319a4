using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Scheduler;
using Serilog;
using Serilog.Context;
using Serilog.Events;

namespace Morph.Server.BusinessLogic.Logging
{

    public static class ServerLogSink
    {
        /// <summary>
        /// Creates and sets a Serilog logger that sinks log messages to a specified logger.
        /// This logger is used in Server.BL to log messages to a more central place.
        /// </summary>
        /// <param name="loggerSink">The sink on which log messages are logged.</param>
        public static void Create(Morph.Scheduler.ILogger loggerSink, LoggingSettings loggingSettings)
        {
            // The level switch and scopes are shared process-wide and must be set before the
            // logger that reads them is built.
            LogConfiguration.SetupLogLevelSwitch(loggingSettings.LogLevelOverride, loggingSettings.LogLevelOverrideTill);
            LogConfiguration.SetupLogScopes(loggingSettings.FilterScopes);
            var config =
                new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(LogConfiguration.LogLevel)
                    .Enrich.FromLogContext() //  This reasonable enricher layers on the properties for the ambient LogContext including "scoped properties" from using blocks
                    .Enrich.With<ExceptionUnwinder>(); // This enricher makes the exception (and sub-exceptions) be part of the additional properties of the log event
            // Every level is passed on; filtering is done only by the level switch.
            config.WriteTo.Sink(new ServerDebugLogSink(loggerSink), LogEventLevel.Verbose);
				
            // Replaces the global logger, so this must run before ConfigureInProcAgentLogging,
            // which wraps whatever logger is current.
            Log.Logger = config.CreateLogger();
        }

        /// <summary>
        /// Configures inbound logging on a designated user-facing sink for Client-User.AgentProcess activity.
        /// </summary>
        /// <param name="routingService">Lookup service for logger sink based on checked-out process id.</param>
        /// <param name="agentsOrchestrator">Orchestrator to update log rollover interval if it changes.</param>
        public static void ConfigureInProcAgentLogging(IAgentSerilogLogEventRoutingService routingService, IAgentsOrchestrator agentsOrchestrator)
        {
            // Without either dependency, agent routing is silently skipped and the current global
            // logger stays unchanged.
            if(routingService == null || agentsOrchestrator == null)
                return;
            var agentSink = new InProcAgentLogSink(routingService, agentsOrchestrator);
            
            // capture and reuse the default logger under the new one.
            var defaultSerilogLogger = Log.Logger;
			
            var config =
                new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(LogConfiguration.LogLevel)
                    .Enrich.FromLogContext() //  This reasonable enricher layers on the properties for the ambient LogContext including "scoped properties" from using blocks
                    .Enrich.With<ExceptionUnwinder>() // This enricher makes the exception (and sub-exceptions) be part of the additional properties of the log event
                    .WriteTo.Logger(defaultSerilogLogger, LogEventLevel.Verbose) // Route the message to the defaults first
                    .WriteTo.Sink(agentSink, LogEventLevel.Verbose);            // Then hand off to the agent-specific sink.
				
            // Calling this twice would wrap the already wrapped logger, and each event would reach
            // the agent sink twice.
            Log.Logger = config.CreateLogger();
        }

    }
}
