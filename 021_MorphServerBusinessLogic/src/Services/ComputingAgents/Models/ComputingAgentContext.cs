using System;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

/// <summary>
/// What an agent is started with: the run-as account's settings and the resolver of its drive
/// mappings. The case tells which bridge builder starts it.
/// </summary>
public abstract class ComputingAgentContext
{
    protected ComputingAgentContext(RunAsAccountSettingsBase runAsAccountSettings, IDriveMappingSettingsResolver driveMappingSettingsResolver)
    {
        RunAsAccountSettings = runAsAccountSettings ?? throw new ArgumentNullException(nameof(runAsAccountSettings));
        DriveMappingSettingsResolver = driveMappingSettingsResolver ?? throw new ArgumentNullException(nameof(driveMappingSettingsResolver));
    }

    public RunAsAccountSettingsBase RunAsAccountSettings { get; }

    public IDriveMappingSettingsResolver DriveMappingSettingsResolver { get; }

    /// <summary>
    /// The agent runs inside the server process.
    /// </summary>
    public sealed class DefaultInProc : ComputingAgentContext
    {
        public DefaultInProc(InProcRunAsAccountSettings runAsAccountSettings, IDriveMappingSettingsResolver driveMappingSettingsResolver)
            : base(runAsAccountSettings, driveMappingSettingsResolver)
        {
        }
    }

    /// <summary>
    /// The agent runs in a process of its own under the account's credentials.
    /// </summary>
    public class ExternalProcess : ComputingAgentContext
    {
        public ExternalProcess(ExternalRunAsAccountSettings runAsAccountSettings, IDriveMappingSettingsResolver driveMappingSettingsResolver,
            RunAsAccountCredentials accountCredentials)
            : base(runAsAccountSettings, driveMappingSettingsResolver)
        {
            AccountCredentials = accountCredentials;
        }

        public RunAsAccountCredentials AccountCredentials { get; }
    }

    /// <summary>
    /// An external agent started by hand for debugging; the server attaches to the given instance.
    /// </summary>
    public sealed class ExternalDebugProcess : ExternalProcess
    {
        public ExternalDebugProcess(ExternalRunAsAccountSettings runAsAccountSettings, IDriveMappingSettingsResolver driveMappingSettingsResolver,
            RunAsAccountCredentials accountCredentials, Guid agentInstanceId)
            : base(runAsAccountSettings, driveMappingSettingsResolver, accountCredentials)
        {
            AgentInstanceId = agentInstanceId;
        }

        public Guid AgentInstanceId { get; }
    }
}
