/*
 * Chooses a license provider from the configuration's case: a key file path, inline key content,
 * or a server lease that also uses the stored environment info.
 */
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

internal sealed class LicenseProviderFactory : ILicenseProviderFactory
{
    internal EnvironmentInfo EnvironmentInfo;

    internal LicenseProviderFactory(EnvironmentInfo environmentInfo)
    {
        EnvironmentInfo = environmentInfo;
    }

    ILicenseProvider ILicenseProviderFactory.CreateProvider(LicenseConfiguration v)
    {
        if (v.IsKeyFilePath)
        {
            var ad = (LicenseConfiguration.KeyFilePath)v;
            var as_ = ad.Item;
            return new LicenseSourceInfo(as_);

        }
        if (v.IsKeyFileContent)
        {
            var @as = (LicenseConfiguration.KeyFileContent)v;
            var as_ = @as.Item;

            return new KeyFileConfig(as_);
        }
        if (v.IsLeaseFromServer)
        {
            var @as = (LicenseConfiguration.LeaseFromServer)v;
            var licenseProviderBehaviours = @as.Item;
            return LicenseProvider2.CreateLicenseProvider(licenseProviderBehaviours, this.EnvironmentInfo);
        }
        // Reached when none of the three cases matched, so a provider with no license and no
        // preview license is returned.
        return new LicenseProvider(LicenseSource.NoLicense, LicensePreviewSource.NoLicense);
    }
}
