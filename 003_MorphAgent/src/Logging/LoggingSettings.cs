/*
 * Builds the process-wide Serilog logger for the agent from its startup logging parameters,
 * sending every event that passes the shared level switch to two sub-loggers. One forwards
 * selected events to the agent log event reporting service resolved from the container, and the
 * other writes to the console. LogConfiguration must receive the override level and scopes before
 * the logger is built, because the root and both sub-loggers read LogConfiguration.LogLevel.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Morph.Agent.Interfaces;
using Morph.Agent.Model;
using Morph.CSContracts.Logging;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;

namespace Morph.Agent.Logging;

/// <summary>
/// Configures agent settings of the logger and pipes them into the streaming service.
/// </summary>
public static class LoggingSettings
{
    public static void Configure(IServiceProvider container, AgentStartupLoggingParameters loggingParameters)
    {
        LogConfiguration.SetupLogLevelSwitch(loggingParameters.LogLevelOverride, loggingParameters.LogOverrideTill);
        LogConfiguration.SetupLogScopes(loggingParameters.EnabledLogScopes);

        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LogConfiguration.LogLevel)
            .WriteTo.Logger(configuration => { ConfigureWcfLogger(container, loggingParameters, configuration); })
            .WriteTo.Logger(ConfigureConsoleLogger)
            .CreateLogger();
    }

    private static void ConfigureWcfLogger(
        IServiceProvider container, 
        AgentStartupLoggingParameters loggingParameters, 
        LoggerConfiguration configuration)
    {
        configuration.MinimumLevel.ControlledBy(LogConfiguration.LogLevel)
            .Enrich.FromLogContext()
            .Filter.ByIncludingOnly(e =>
        {
            // Events carrying the opt-out property are never forwarded, even when forwarding is
            // on. With forwarding on, every other event passes. With it off, only events whose ctx
            // scalar is WCF or AGNT pass, so an event with ctx DB is dropped.
            if (e.Properties.TryGetValue("options-channel-wcf-no-log-policy", out _))
            {
                return false;
            }

            if (loggingParameters.WcfForwardingEnabled)
                return true;

            if (!e.Properties.TryGetValue("ctx", out var scope))
                return false;

            if (scope is not ScalarValue sv)
                return false;

            var scopeName = sv.Value;
            return "WCF".Equals(scopeName) || "AGNT".Equals(scopeName);
        })
            .WriteTo
            .WCFLoggerSink(container.GetRequiredService<IAgentLogEventReportingService>());
    }

    /// <summary>
    /// Verbose events never reach the console, because this sink's Debug floor applies even when
    /// the shared switch lets them through.
    /// </summary>
    private static void ConfigureConsoleLogger(LoggerConfiguration lc) =>
        lc.WriteTo.Console(
            restrictedToMinimumLevel: LogEventLevel.Debug,
            outputTemplate: "{Timestamp:HH:mm:ss} [{Level:u3}] [{ctx}] {Message}{NewLine}{Exception}");
}
