/*
 * OpenID Connect sign-in provider that runs the shared OAuth sign-in flow with its provider type
 * fixed to OpenId, so it acts only on requests for OpenId integrations.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Authentication;

public class OpenIdAuthenticationProvider : OAuthAuthenticationProviderBase
{
    /// <summary>
    /// Every dependency is forwarded to the base constructor.
    /// </summary>
    public OpenIdAuthenticationProvider(
        IExtLoginAndGroupsQueryService extLoginAndGroupsQueryService,
        IIdPDefinitionResolver iIdPDefinitionResolver,
        IUserIdentityFactory userIdentityFactory,
        IServerFeaturesService serverFeatures,
        IIdPIntegrationProvidersManager idPManager) :
        base(extLoginAndGroupsQueryService, iIdPDefinitionResolver, userIdentityFactory, serverFeatures, idPManager, IdPType.OpenId)
    {
    }
}
