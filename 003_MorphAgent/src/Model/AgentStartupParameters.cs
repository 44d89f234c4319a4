using System.Collections.Generic;
using Serilog.Events;

namespace Morph.Agent.Model;

/// <summary>
/// Params that define the agent WCF approcah: logging enabled, logging level,
/// expiry time for all the settings.
/// </summary>
public class AgentStartupLoggingParameters
{
    /// <summary>
    /// Indicate whether agent should push logs via WCF back to service.
    /// </summary>
    public bool WcfForwardingEnabled { get; set; }

    /// <summary>
    /// Overriden logging level, if any.
    /// </summary>
    public LogEventLevel? LogLevelOverride { get; set; }

    /// <summary>
    /// Expiry time for the log level.
    /// </summary>
    public DateTime? LogOverrideTill { get; set; }

    /// <summary>
    /// List of all enabled logging scopes for this session.
    /// </summary>
    public List<string> EnabledLogScopes { get; set; } = new List<string>();

    /// <summary>
    /// Empty logging parameters.
    /// </summary>
    public static AgentStartupLoggingParameters Default => new AgentStartupLoggingParameters();

    /// <summary>
    /// Parses agent startup logging parameters from the command prompt.
    /// </summary>
    public static AgentStartupLoggingParameters FromCommandLine(Dictionary<string, string> paramsDict)
    {
        var @default = AgentStartupLoggingParameters.Default;
        if (paramsDict.TryGetValue("logWcf", out _))
            @default.WcfForwardingEnabled = true;

        if (paramsDict.TryGetValue("logLevel", out var foundLogLevel) && Enum.TryParse(foundLogLevel, true, out LogEventLevel minLogLevel))
            @default.LogLevelOverride = minLogLevel;

        if (paramsDict.TryGetValue("logLevelTill", out var expiryTime) && DateTime.TryParse(expiryTime, out var expiryTimeParsed))
            @default.LogOverrideTill = expiryTimeParsed;

        if (paramsDict.TryGetValue("logScopes", out var enabledLogScopes))
        {
            foreach (var x in enabledLogScopes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                @default.EnabledLogScopes.Add(x);
            }
        }
        return @default;
    }
}


/// <summary>
/// Agent start-up parameters.
/// </summary>
public class AgentStartupParameters
{
    /// <summary>
    /// Config id.
    /// </summary>
    public Guid ConfigId { get; set; }

    /// <summary>
    /// Agent instance id.
    /// </summary>
    public Guid AgentInstanceId { get; set; }

    /// <summary>
    /// Agent dispatcher id.
    /// </summary>
    public Guid AgentDispatcherId { get; set; }

    /// <summary>
    /// Server instance id.
    /// </summary>
    public Guid ServerInstanceId { get; set; }

    /// <summary>
    /// Logical name for the running agent.
    /// </summary>
    public string AgentName { get; set; }

    /// <summary>
    /// Dispatcher sid determines the identity of the agent user
    /// that is running this process at the moment.
    /// Should be used after service worker is started to identify with which account
    /// should the agent be executed.
    /// </summary>
    public string DispatcherSid { get; set; }

    /// <summary>
    /// Logging parameters.
    /// </summary>
    public AgentStartupLoggingParameters LoggingParameters { get; set; } = AgentStartupLoggingParameters.Default;
}
