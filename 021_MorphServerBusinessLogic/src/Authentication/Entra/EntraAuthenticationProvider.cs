/*
 * Entra sign-in provider that reuses the shared OAuth sign-in flow unchanged and fixes its
 * provider type to Entra, so it acts only on requests for Entra integrations.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Authentication.Entra;

public class EntraAuthenticationProvider : OAuthAuthenticationProviderBase
{
    /// <summary>
    /// Every dependency is passed straight to the base constructor.
    /// </summary>
    public EntraAuthenticationProvider(
        IExtLoginAndGroupsQueryService extLoginAndGroupsQueryService,
        IIdPDefinitionResolver iIdPDefinitionResolver,
        IUserIdentityFactory userIdentityFactory,
        IServerFeaturesService serverFeatures,
        IIdPIntegrationProvidersManager idPManager) :
        base(extLoginAndGroupsQueryService, iIdPDefinitionResolver, userIdentityFactory, serverFeatures, idPManager, IdPType.Entra)
    {
    }
}
