/*
 * Builds ComputingAgentContext values from run-as account settings; the debug variant takes
 * external settings and an explicit agent instance Guid.
 */
using System;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IComputingAgentContextBuilderFactory
{
    ComputingAgentContext BuildAgentTypeConfiguration(RunAsAccountSettingsBase settings);
    ComputingAgentContext BuildDebugAgentTypeConfiguration(ExternalRunAsAccountSettings settings, Guid agentInstanceId);
}
