using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Hands the licence key the server sends to the engine's licensing service, for the server
/// environment of the product id the agent was configured with, and answers what that service
/// makes of it. The key is not read here: the licensing service decides.
/// </summary>
public class LicenseAgentProvider : ILicenseAgentProvider
{
    private static readonly TimeSpan LicenseRefreshInterval = TimeSpan.FromHours(24);

    private readonly ICurrentAgentConfigurationService _currentAgentConfigurationService;

    public LicenseAgentProvider(ICurrentAgentConfigurationService currentAgentConfigurationService)
    {
        _currentAgentConfigurationService = currentAgentConfigurationService;
    }

    public async Task<InstallLicenseResult> InstallLicenseAsync(Stream licenseContent, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(licenseContent);

        string keyContent;
        using (var reader = new StreamReader(licenseContent, Encoding.ASCII, false, 4096, leaveOpen: true))
        {
            keyContent = await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
        }

        // Named in full: a service class of the same name stands in the global namespace. The
        // service is set up anew for the configured product id: ReInitialize is the licensing
        // service's own path for replacing the one in use.
        var environmentInfo = LicensingUtil.GetServerEnvironmentInfo(_currentAgentConfigurationService.ProductId);
        var service = Morph.Engine.Licensing.LicensingService.ReInitialize(LicenseRefreshInterval, environmentInfo);
        var (_, result) = await service
            .ChangeConfigurationAsync(LicenseConfiguration.NewKeyFileContent(keyContent), cancellationToken)
            .ConfigureAwait(false);

        return result switch
        {
            LicenseResultForClients.License license when !license.Item.LicenseDetails.IsFree =>
                new InstallLicenseResult { IsValid = true },
            LicenseResultForClients.Error error =>
                new InstallLicenseResult { IsValid = false, Message = Morph.Engine.Licensing.LicensingHelpers.GetErrorMessage(error.Item) },
            LicenseResultForClients.FallbackFreeLicense fallback =>
                new InstallLicenseResult { IsValid = false, Message = Morph.Engine.Licensing.LicensingHelpers.GetErrorMessage(fallback.Item) },
            _ => new InstallLicenseResult { IsValid = false, Message = "The application is not activated by a license key." }
        };
    }
}
