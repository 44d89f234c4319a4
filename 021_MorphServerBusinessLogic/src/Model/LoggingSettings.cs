using System;
using System.Xml.Linq;

using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Server.FSLogic;

using Serilog.Events;

namespace Morph.Server.BusinessLogic.Model;

/// <summary>
/// Logging settings for server software
/// </summary>
public class LoggingSettings
{
    public const string XmlElementName = "LoggingSettings";

    /// <summary>
    /// Log level override
    /// </summary>
    public LogEventLevel? LogLevelOverride { get; set; } = null;

    /// <summary>
    /// Till that time level override would be in effect
    /// </summary>
    public DateTime? LogLevelOverrideTill { get; set; } = null;

    /// <summary>
    /// Have the agent instance logging events forwarded to the core
    /// </summary>
    public bool AgentWcfForwardingEnabled { get; set; } = false;

    /// <summary>
    /// Only write messages whose scope matches any of scopes in the list.
    /// </summary>
    public string[] FilterScopes { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Creates <see cref="LoggingSettings"/> from configuration
    /// </summary>
    /// <param name="element">Configuration</param>
    public static LoggingSettings ReadFromXml(XElement element)
    {
        // A missing element yields the defaults: no override, no forwarding, and no filter scopes.
        if (element == null)
        {
            return new LoggingSettings();
        }

        // FilterScopes is stored as one string separated by ';'. Empty entries are dropped, so
        // "a;;b" reads as ["a","b"] and an empty attribute reads as an empty array.
        string[] filterScope = element.GetXAttributeValue("FilterScopes", true)
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        return new LoggingSettings()
        {
            LogLevelOverrideTill = element.GetXAttributeNullableDateTimeValue("LogLevelOverrideTill"),
            LogLevelOverride = element.GetXAttributeNullableEnumValue<LogEventLevel>("LogLevelOverride"),
            AgentWcfForwardingEnabled = element.GetXAttributeBoolValue("AgentWcfForwardingEnabled", false),
            FilterScopes = filterScope
        };
    }

    /// <summary>
    /// Converts this instance to XML
    /// </summary>
    public XElement ToXml()
    {
        var element = new XElement(XmlElementName);

        // Optional values are written only when set, so reading the XML back gives null for an
        // absent override.
        if (LogLevelOverride.HasValue)
        {
            element.AddAttribute("LogLevelOverride", LogLevelOverride.Value);
        }

        if (LogLevelOverrideTill.HasValue)
        {
            element.AddDateTimeAttribute("LogLevelOverrideTill", LogLevelOverrideTill.Value);
        }

        element.AddAttribute("AgentWcfForwardingEnabled", AgentWcfForwardingEnabled);
        // Joining with ';' matches the split in ReadFromXml. A scope that itself contains ';'
        // would be split into two scopes on the next read.
        element.AddAttribute("FilterScopes", string.Join(";", FilterScopes));

        return element;
    }

    /// <summary>
    /// <see cref="IConfigurableTask.ToHumanReadable"/>
    /// </summary>
    public HumanReadableDescription ToHumanReadable()
    {
        var answer = new HumanReadableDescription();
        // FilterScopes does not appear in this human-readable description.
        answer.Add($"Override log level: '{(!LogLevelOverride.HasValue ? "No" : LogLevelOverride.ToString())}'");

        if (LogLevelOverrideTill.HasValue)
        {
            answer.Add($"Override log level till: '{LogLevelOverrideTill.Value}'");
        }

        answer.Add($"Agent WCF forwarding {(AgentWcfForwardingEnabled ? "ENABLED" : "disabled")}");
        return answer;
    }
}
