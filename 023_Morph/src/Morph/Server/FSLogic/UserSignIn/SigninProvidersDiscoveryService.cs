using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.UserSignIn;

[Serializable]
public class SigninProvidersDiscoveryService : Morph.Server.FSLogic.Interfaces.ISigninProvidersDiscoveryService
{
    internal Morph.Server.FSLogic.Interfaces.ISpacesService spacesService;

    internal Morph.Server.FSLogic.Interfaces.IServerFeaturesService serverFeaturesService;

    internal Morph.Server.FSLogic.Interfaces.IdP.IIdPIntegrationProvidersManager providersManager;

    /// <summary>
    /// Builds one entry per provider per space it applies to, so a provider serving several spaces
    /// appears once for each, with that space's settings. The enterprise flag is re-read for every
    /// entry, so it can differ within one result if the feature changes mid-run.
    /// </summary>
    internal DiscoveredAuthProvider[] evaluate()
    {
        var result = spacesService.Spaces;
        var list = ArrayModule.OfSeq(result.SelectMany(space =>
            ArrayModule.OfSeq(
                providersManager.Providers.Where(provider => provider.ForSpace(space.Oid))
                    .Select(provider => serverFeaturesService.IsServerFeatureActive(FeatureGateKeys.enterprise)
                        ? new DiscoveredAuthProvider(provider.GetSettings(space.Oid), provider.Stereotype, true)
                        : new DiscoveredAuthProvider(provider.GetSettings(space.Oid), provider.Stereotype,
                            false)))));
        // Returns a fresh copy of the array; empty when there are no spaces or no matching
        // providers.
        return list.ToArray();
    }

}
