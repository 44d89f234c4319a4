using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Stand-in for ServerFeaturesService, which reads the licence through ICachedLicenseManager (kept out
    /// with the licensing module under the licensing rule). It answers as ServerFeaturesService does for a
    /// server without a licence: the failed licence result grants no feature (LicenseValidationResult), so
    /// no feature is licensed or enabled, only the default space, no API servers and no catalog spaces.
    /// </summary>
    public class NoLicenseServerFeaturesService : IServerFeaturesService
    {
        /// <summary>
        /// The pack count the licence manager takes for "unlimited" (CachedLicenseManager).
        /// </summary>
        private const int UnlimitedPackCount = 100000;

        public bool IsFeatureLicensed(ServerFeature serverFeature) => false;

        public bool IsFeatureEnabled(ServerFeature serverFeature) => false;

        public SpacesLicensingMode SpacesLicensingMode => ServerLicenseFeatureSet.SpacesLicensingMode;

        public int LicensedApiServersCount => ServerLicenseFeatureSet.LicensedAPIServersCount;

        public int LicensedCatalogSpacesCount => ServerLicenseFeatureSet.LicensedCatalogSpacesCount;

        public int FeatureUnlimitedConstant => UnlimitedPackCount;

        public ServerLicenseFeatureSet ServerLicenseFeatureSet { get; } = new ServerLicenseFeatureSet(
            false, false, false, false, false, SpacesLicensingMode.SingleDefaultSpaceOnly, 0, 0, false, false);
    }
}
