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
    internal Morph.Server.FSLogic.Interfaces.IdP.IIdPIntegrationProvidersManager providersManager;

    public SigninProvidersDiscoveryService(Morph.Server.FSLogic.Interfaces.IdP.IIdPIntegrationProvidersManager providersManager)
    {
        this.providersManager = providersManager;
    }

    public DiscoveredAuthProvider[] DiscoverPublicProviders() => evaluate();

    /// <summary>
    /// Builds one entry per enabled provider that is configured (the server's identity providers stand for
    /// all its spaces); the rescue login, which is no configurable provider, is not offered on the sign-in
    /// screen. "Keep me signed in" is offered only where the server's enterprise feature is active (the first
    /// commit's gate); the built features service has no such feature and this server runs without a licence,
    /// so it is not offered.
    /// </summary>
    internal DiscoveredAuthProvider[] evaluate()
    {
        var list = ArrayModule.OfSeq(
            providersManager.EnumerateExternalAndInternal(true)
                .OfType<Morph.Server.FSLogic.Interfaces.IdP.IConfigurableIdPIntegration>()
                .Where(provider => provider.IsConfigured)
                .Select(provider => new DiscoveredAuthProvider
                {
                    publicName = provider.IdPIdDefinition.DisplayName,
                    idPType = provider.IdPIdDefinition.IdPType,
                    ProviderId = provider.IdPIdDefinition.IdPId,
                    canKeepLongSession = false
                }));
        // Returns a fresh copy of the array; empty when there are no matching providers.
        return list.ToArray();
    }

}
