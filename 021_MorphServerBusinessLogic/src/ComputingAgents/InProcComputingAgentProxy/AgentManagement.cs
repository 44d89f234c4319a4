/*
 * Carries out agent management commands in the server's own process by handing each to a service:
 * configuration, license install, data-type map upload, job cancellation, outgoing SSL settings
 * and cancelling all run sessions. The license and data-type map uploads await their provider.
 * Every other call finishes its work before it returns a completed task.
 * SetAgentInternalStateToRunning and WaitUntilCompleteAndStop return a completed task and do
 * nothing else.
 */
using System.Threading.Tasks;

using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.OutgoingSsl;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

internal class AgentManagement : 
    IAgentManagement
{
    private readonly ILicenseAgentProvider _licenseHandlerSharedImlementation;
    private readonly ICurrentAgentConfigurationService _currentAgentConfigurationService;
    private readonly IDatatypesMapAgentProvider _datatypesMapAgentProvider;
    private readonly IRunSessionsAgentProvider _runSessionsAgentProvider;
    private readonly IJobRegistrationService _jobRegistrationService;
    private readonly IOutgoingSslConfigurationApplier _outgoingSslConfigurationApplier;

    public AgentManagement(
        ILicenseAgentProvider licenseHandlerSharedImlementation, 
        ICurrentAgentConfigurationService currentAgentConfigurationService,
        IDatatypesMapAgentProvider datatypesMapAgentProvider,
        IRunSessionsAgentProvider runSessionsAgentProvider,
        IJobRegistrationService jobRegistrationService,
        IOutgoingSslConfigurationApplier outgoingSslConfigurationApplier)
    {
        _licenseHandlerSharedImlementation = licenseHandlerSharedImlementation;
        _currentAgentConfigurationService = currentAgentConfigurationService;
        _datatypesMapAgentProvider = datatypesMapAgentProvider;
        _runSessionsAgentProvider = runSessionsAgentProvider;
        _jobRegistrationService = jobRegistrationService;
        _outgoingSslConfigurationApplier = outgoingSslConfigurationApplier;
    }

    public Task Configure (AgentConfiguration agentConfiguration)
    {
        // A null configuration throws ArgumentNullException. Only ProductId and OtherLogsFolder
        // are passed on to the current-configuration service.
        ArgumentNullException.ThrowIfNull (agentConfiguration);

        _currentAgentConfigurationService.Configure (agentConfiguration.ProductId, agentConfiguration.OtherLogsFolder);

        return Task.CompletedTask;
    }

    public async Task<InstallLicenseResult> LicenseInstall(Stream licenseContent)
    {
        // ConfigureAwait(false) lets the continuation run on any thread instead of a captured
        // context.
        return await _licenseHandlerSharedImlementation.InstallLicenseAsync(licenseContent).ConfigureAwait(false);
    }

    public Task SetAgentInternalStateToRunning()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    public Task CancelDistributedJob(Guid distributedJobId)
    {
        // Cancellation goes through the job registration service by the distributed job's id. The
        // task completes once that call has returned.
        _jobRegistrationService.Cancel(distributedJobId);

        return System.Threading.Tasks.Task.CompletedTask;
    }

    public Task ConfigureOutgoingSsl(OutgoingSslSettings outgoingSslSettings)
    {
        _outgoingSslConfigurationApplier.Apply (outgoingSslSettings);

        return System.Threading.Tasks.Task.CompletedTask;
    }

    public Task CancellAllAndStop()
    {
        // Cancels every run session through the provider. Nothing else is stopped here, and the
        // returned task is already complete.
        _runSessionsAgentProvider.CancelAllSession();

        return System.Threading.Tasks.Task.CompletedTask;
    }

    public Task WaitUntilCompleteAndStop()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    public async Task UploadDataTypesMap (Stream dataTypesMapContent)
    {
        await _datatypesMapAgentProvider.InstallDatatypesMapAsync (dataTypesMapContent);
    }
}
