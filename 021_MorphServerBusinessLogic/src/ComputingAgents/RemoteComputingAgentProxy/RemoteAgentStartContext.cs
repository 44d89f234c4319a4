/*
 * Immutable set of values for starting one remote worker: the identifiers passed to the worker on
 * its command line, the credentials it runs under, and optional run-as settings that supply its
 * display name.
 */
using System;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;

/// <summary>
/// Agent start context with remote agents specific start options
/// </summary>
public class RemoteAgentStartContext : AgentStartingContextBase
{
    public RemoteAgentStartContext(Guid agentInstanceId,
        Guid dispatcherId, Guid serverInstanceId,
        RunAsAccountCredentials accountCredentials,
        RunAsAccountSettingsBase? runAsAccountSettings)
    {
        AgentInstanceId = agentInstanceId;
        DispatcherId = dispatcherId;
        ServerInstanceId = serverInstanceId;
        // Credentials are required. The run-as settings may be null, in which case the worker is
        // named UNKNOWN.
        AccountCredentials = accountCredentials ?? throw new ArgumentNullException(nameof(accountCredentials));
        RunAsAccountSettings = runAsAccountSettings;
    }

    public Guid AgentInstanceId { get; }
    public Guid DispatcherId { get; }
    public Guid ServerInstanceId { get; }

    public RunAsAccountCredentials AccountCredentials { get; }
    public RunAsAccountSettingsBase? RunAsAccountSettings { get; }
}
