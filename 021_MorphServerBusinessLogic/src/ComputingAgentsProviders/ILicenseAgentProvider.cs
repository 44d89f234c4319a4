/*
 * Installs a license read from a stream and reports the outcome as an InstallLicenseResult.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface ILicenseAgentProvider
{
    Task<InstallLicenseResult> InstallLicenseAsync(Stream licenseContent, CancellationToken cancellationToken = default);
}
