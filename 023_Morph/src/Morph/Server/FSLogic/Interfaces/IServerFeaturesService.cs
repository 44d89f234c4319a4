/*
 * Declares licensing queries: whether a feature is licensed or enabled, the spaces licensing mode,
 * the licensed counts of API servers and catalog spaces, an unlimited constant, and the full
 * feature set.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface IServerFeaturesService
{
    bool IsFeatureLicensed(Morph.Server.FSLogic.Models.ServerFeature serverFeature);

    bool IsFeatureEnabled(Morph.Server.FSLogic.Models.ServerFeature serverFeature);

    Morph.Server.FSLogic.Models.SpacesLicensingMode SpacesLicensingMode { get; }

    int LicensedApiServersCount { get; }

    int LicensedCatalogSpacesCount { get; }

    int FeatureUnlimitedConstant { get; }

    ServerLicenseFeatureSet ServerLicenseFeatureSet { get; }
}
