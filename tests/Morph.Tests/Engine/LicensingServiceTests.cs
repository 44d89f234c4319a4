// The licensing module (015 src/Morph/Engine/Licensing/LicensingService.cs) as the programs start it:
// with no key, a missing or unreadable key, or a server lease that cannot be reached, nothing is licensed
// beyond the free licence.
using System;
using System.Threading;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Engine;

// The licensing service is one per process: the tests that set it up run one after another.
[Collection("Licensing service")]
public class LicensingServiceTests
{
    private static (EnvironmentInfo, LicenseResultForClients) ApplyNoLicense(EnvironmentInfo environment) =>
        Apply(environment, LicenseConfiguration.NoLicense);

    internal static (EnvironmentInfo, LicenseResultForClients) Apply(EnvironmentInfo environment, LicenseConfiguration configuration)
    {
        // The service as the programs start it; ReInitialize replaces one another test left.
        var service = Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment);
        return service.ChangeConfigurationAsync(configuration, CancellationToken.None).GetAwaiter().GetResult();
    }

    [Fact]
    public void A_command_line_run_without_a_key_is_refused()
    {
        var environment = EnvironmentInfo.NewCommandLine(new CommandLineEnvironmentInfo("machine", "worker", new Version(1, 0)));

        var (_, result) = ApplyNoLicense(environment);

        var error = Assert.IsType<LicenseResultForClients.Error>(result);
        Assert.True(error.Item.IsLicenseNotSpecified);
    }

    [Fact]
    public void A_desktop_without_a_key_gets_only_the_free_licence()
    {
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);

        var (_, result) = ApplyNoLicense(environment);

        // morph-cmd and the headless desktop run stop on a free licence.
        var license = Assert.IsType<LicenseResultForClients.License>(result);
        Assert.True(license.Item.LicenseDetails.IsFree);
    }

    [Fact]
    public void A_key_file_that_is_not_there_is_refused_as_missing()
    {
        // morph-cmd's --license names a key file; the licence comes from that file, read when the
        // configuration is applied.
        var environment = EnvironmentInfo.NewCommandLine(new CommandLineEnvironmentInfo("machine", "worker", new Version(1, 0)));
        var keyFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".key");

        var (_, result) = Apply(environment, LicenseConfiguration.NewKeyFilePath(keyFile));

        var error = Assert.IsType<LicenseResultForClients.Error>(result);
        var keyError = Assert.IsType<LicenseError.LicenseKeyError>(error.Item);
        Assert.True(keyError.Item1.IsMissing);
        Assert.Equal(keyFile, keyError.Item2);
    }

    [Fact]
    public void A_key_given_as_text_is_refused_as_unreadable()
    {
        // No key can be verified here (the verification key is not in the tree): a key is refused
        // before any of its rules is read, whatever its text.
        var environment = EnvironmentInfo.NewCommandLine(new CommandLineEnvironmentInfo("machine", "worker", new Version(1, 0)));

        var (_, result) = Apply(environment, LicenseConfiguration.NewKeyFileContent("1.AAAA"));

        var error = Assert.IsType<LicenseResultForClients.Error>(result);
        var keyError = Assert.IsType<LicenseError.LicenseKeyError>(error.Item);
        Assert.True(keyError.Item1.IsUnreadable);
    }

    [Fact]
    public void A_lease_from_a_server_address_that_is_no_address_is_refused_as_a_server_link_error()
    {
        // A desktop leasing its licence from a server: the address is checked before any call;
        // the desktop then falls back to the free licence, which carries the error.
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        var link = new ServerLinkData("no server here", Microsoft.FSharp.Core.FSharpOption<string>.None);

        var (_, result) = Apply(environment, LicenseConfiguration.NewLeaseFromServer(() => link));

        var fallback = Assert.IsType<LicenseResultForClients.FallbackFreeLicense>(result);
        var tokenError = Assert.IsType<LicenseError.LicenseTokenError>(fallback.Item);
        Assert.True(tokenError.Item.IsServerLinkError);
    }
}
