/*
 * Turns run-as account settings into a ComputingAgentContext that pairs the settings with a
 * drive-mapping resolver built from the shared path resolver and settings manager. The runtime
 * type of the settings picks the context variant: in-process settings give DefaultInProc, and
 * external ones give ExternalProcess carrying the account credentials. A separate entry point
 * produces an ExternalDebugProcess context tagged with a caller-supplied agent instance id. Each
 * call creates a fresh resolver, and none is cached.
 */
using System;
using System.IO.Abstractions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public class ComputingAgentContextBuilderFactory : IComputingAgentContextBuilderFactory
{
    private readonly ISystemPathResolver _applicationPathMappingService;
    private readonly ISettingsManager _settingsManager;

    public ComputingAgentContextBuilderFactory(
        ISystemPathResolver applicationPathMappingService,
        ISettingsManager settingsManager)
    {
        _applicationPathMappingService = applicationPathMappingService;
        _settingsManager = settingsManager;
    }

    public ComputingAgentContext BuildAgentTypeConfiguration(RunAsAccountSettingsBase settings)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        // Pattern matching on the runtime type; any other RunAsAccountSettingsBase subclass falls
        // to default and throws NotSupportedException.
        switch (settings)
        {
            case InProcRunAsAccountSettings defaultSettings:
                var defaultRunAsAccountDriveMappingSettingsResolver =
                    new DefaultRunAsAccountDriveMappingSettingsResolver(_applicationPathMappingService, _settingsManager);
                return new ComputingAgentContext.DefaultInProc(defaultSettings,  defaultRunAsAccountDriveMappingSettingsResolver);

            case ExternalRunAsAccountSettings externalSettings:
                // Unlike the in-process resolver, this one also receives the external settings
                // themselves.
                var externalRunAsAccountDriveMappingSettingsResolver =
                    new ExternalRunAsAccountDriveMappingSettingsResolver(externalSettings, _applicationPathMappingService, _settingsManager);
                return new ComputingAgentContext.ExternalProcess(externalSettings, externalRunAsAccountDriveMappingSettingsResolver, externalSettings.Credentials);

            default:
                throw new NotSupportedException("RunAs account configuration type not supported");
        }
    }
        
    /// <summary>
    /// Skips the type switch because the settings are already external; agentInstanceId is passed
    /// straight into the debug context alongside the credentials.
    /// </summary>
    public ComputingAgentContext BuildDebugAgentTypeConfiguration(ExternalRunAsAccountSettings e, Guid agentInstanceId)
    {
        var externalRunAsAccountDriveMappingSettingsResolver =
            new ExternalRunAsAccountDriveMappingSettingsResolver(e, _applicationPathMappingService, _settingsManager);
        return new ComputingAgentContext.ExternalDebugProcess(e, externalRunAsAccountDriveMappingSettingsResolver, e.Credentials, agentInstanceId);
    }
}
