/*
 * Shared sign-in handler for OAuth-style identity providers. HandleInternal looks up the
 * integration for the request's provider id and has it exchange the authorization code for user
 * and group data. It reports success or error back to the integration manager and then hands the
 * claims to ProcessSigninAsync. ValidateLicense gates the method on a server feature, and
 * CanHandle decides which provider definitions this handler claims.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.UserSignIn;
using Morph.Server.BusinessLogic.Services.IdP;

namespace Morph.Server.BusinessLogic.Authentication;

public abstract class OAuthAuthenticationProviderBase : ExtIdPClaimsAuthenticationProviderBase<OAuthSignInRequest>
{
    private readonly IServerFeaturesService _serverFeatures;

    private readonly IIdPIntegrationProvidersManager _idPManager;

    public override int Order => 1;

    public override Type KnownMessageType => typeof(OAuthSignInRequest);

    protected OAuthAuthenticationProviderBase(
        IExtLoginAndGroupsQueryService extLoginAndGroupsQueryService,
        IIdPDefinitionResolver iIdPDefinitionResolver,
        IUserIdentityFactory userIdentityFactory,
        IServerFeaturesService serverFeatures,
        IIdPIntegrationProvidersManager idPManager,
        IdPType type) : base(extLoginAndGroupsQueryService, iIdPDefinitionResolver, userIdentityFactory, type)
    {
        _serverFeatures = serverFeatures;
        _idPManager = idPManager;
    }

    public override async Task<UserSignInHandlerResult> HandleInternal(
        OAuthSignInRequest signInRequest,
        SignInContext signinContext,
        CancellationToken cancellationToken)
    {
        ExtIdPClaimsData claimsData;
        try
        {
            // NotApplicable, not a failure, is returned when no OAuth integration is registered
            // for the id, when it is disabled, or when it belongs to a provider type other than
            // this subclass's.
            if (!_idPManager.TryGetFor<IOAuthIdPIntegration>(signInRequest.IdPId, out var oAuthIntegration)
                || !oAuthIntegration.IsEnabled
                || !oAuthIntegration.IdPIdDefinition.IdPType.Equals(IdProviderType))
            {
                return UserSignInHandlerResult.NotApplicable;
            }

            // The PKCE code challenge is passed along with the code; group membership is reduced
            // to group object ids for the claims.
            var idPUserData = await oAuthIntegration.GetUserDataAsync(signInRequest.Code, signInRequest.CodeChallenge, cancellationToken);
            var idPUser = idPUserData.User;
            var groups = idPUserData.Groups;

            claimsData = new ExtIdPClaimsData(
                signInRequest.IdPId,
                idPUser.FullyQualifiedName,
                idPUser.DisplayName,
                idPUser.UserObjectId,
                idPUser.DeferredUserObjectId,
                groups.Select(g => g.GroupObjectId).ToArray());
            
            _idPManager.OnProviderSuccess(signInRequest.IdPId);
        }
        catch (IdentityManagementException ex)
        {
            // Identity-management errors become a rejection that carries their message, and they
            // are not reported to the manager as provider errors.
            return UserSignInHandlerResult.NewReject(ex.Message);
        }
        catch (Exception ex)
        {
            // Any other exception is recorded against the provider before a failure result is
            // returned.
            _idPManager.OnProviderError(signInRequest.IdPId, ex);
            return UserSignInHandlerResult.NewFailure(ex);
        }

        // This runs outside the try, so errors raised while the claims are processed are neither
        // caught here nor reported to the manager.
        return await ProcessSigninAsync(claimsData, signinContext, signInRequest.KeepSignedIn, cancellationToken);
    }

    public override Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string> ValidateLicense(
        OAuthSignInRequest signInRequest,
        SignInContext signinContext,
        CancellationToken cancellationToken)
    {
        // Both subclasses check the Entra feature. Licensing is tested before enablement, and
        // either failure gives the same message.
        if (!_serverFeatures.IsFeatureLicensed(ServerFeature.Entra)) return Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError("Unable to sign in using this method. Please contact support or use another sign-in option.");
        if (!_serverFeatures.IsFeatureEnabled(ServerFeature.Entra)) return Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewError("Unable to sign in using this method. Please contact support or use another sign-in option.");

        return Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, string>.NewOk(default);
    }

    public override InitiatorAuthentication BuildInitiatorAuthentication(ExtIdPClaimsData claimsData)
    {
        // The external identity is keyed only by the user's fully qualified name.
        return InitiatorAuthentication.NewExternalIdentity(claimsData.UserFullyQualifiedName);
    }

    public override bool CanHandle(IdPIdDefinition idPDefinition)
    {
        // Unlike HandleInternal, this does not check IsEnabled, so a disabled integration of the
        // matching type is still claimed.
        return _idPManager.TryGetFor(idPDefinition.IdPId, out IIdPIntegration idPIntegration)
               && idPIntegration is IOAuthIdPIntegration
               && idPIntegration.IdPIdDefinition.IdPType.Equals(IdProviderType);
    }
}
