/*
 * Management commands for an agent: configuration, license install from a stream, data-type map
 * upload, two stop modes, switching internal state to running, cancelling a distributed job by
 * Guid and outgoing SSL settings; all of them return tasks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IAgentManagement
{
    Task Configure(AgentConfiguration agentConfiguration);
    Task<InstallLicenseResult> LicenseInstall(Stream licenseContent);
    Task UploadDataTypesMap(Stream dataTypesMapContent);
    Task CancellAllAndStop();
    Task WaitUntilCompleteAndStop();
    Task SetAgentInternalStateToRunning();
    Task CancelDistributedJob(Guid distributedJobId);
    Task ConfigureOutgoingSsl(OutgoingSslSettings outgoingSslSettings);
}
