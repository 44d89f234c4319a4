using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.UserSignIn
{
    /// <summary>
    /// The sign-in of an external identity provider once it has given the user's claims: the user is the account
    /// whose login of that provider has the claimed object id (or, for a user not synced yet, its deferred id), with
    /// the provider's groups the claims name. Where no login matches, the provider approved a user who has no
    /// account yet (ApproveButNoUserAccount, with no server-wide permission).
    /// </summary>
    [Serializable]
    public abstract class ExtIdPClaimsAuthenticationProviderBase<TSignInRequest> : UserAuthenticationProviderBase<TSignInRequest>
        where TSignInRequest : SignInRequestBase
    {
        internal IExtLoginAndGroupsQueryService extLoginAndGroupsQueryService;

        internal IIdPDefinitionResolver iIdPDefinitionResolver;

        internal IUserIdentityFactory userIdentityFactory;

        protected ExtIdPClaimsAuthenticationProviderBase(IExtLoginAndGroupsQueryService extLoginAndGroupsQueryService,
            IIdPDefinitionResolver iIdPDefinitionResolver, IUserIdentityFactory userIdentityFactory, IdPType idPType)
        {
            this.extLoginAndGroupsQueryService = extLoginAndGroupsQueryService;
            this.iIdPDefinitionResolver = iIdPDefinitionResolver;
            this.userIdentityFactory = userIdentityFactory;
            this.idProviderType = idPType;
        }

        /// <summary>How the initiator of a session opened with these claims authenticated.</summary>
        public abstract InitiatorAuthentication BuildInitiatorAuthentication(ExtIdPClaimsData claimsData);

        /// <summary>Whether this handler signs in through the given identity provider.</summary>
        public abstract bool CanHandle(IdPIdDefinition idPDefinition);

        public async Task<UserSignInHandlerResult> ProcessSigninAsync(ExtIdPClaimsData claimsData, SignInContext signinContext, bool keepSignedIn,
            CancellationToken cancellationToken)
        {
            var definition = this.iIdPDefinitionResolver.GetDefinition(claimsData.idPId);
            if (definition == null || !CanHandle(definition.Value))
            {
                return UserSignInHandlerResult.NewReject("The identity provider is not available");
            }

            var found = await this.extLoginAndGroupsQueryService.FindUserAndExtGroupsAsync(new FindUserAndExtGroupsByObjectId(claimsData.idPId,
                claimsData.userDeferredObjectId, FSharpOption<StrictIdPObjectId>.Some(claimsData.userObjectId), claimsData.groupsObjectIds ?? Array.Empty<StrictIdPObjectId>()),
                cancellationToken).ConfigureAwait(false);
            if (found.User.IsError)
            {
                return UserSignInHandlerResult.NewFailure(found.User.ErrorValue);
            }

            var groups = found.Groups.Select(x => x.UserGroupId).ToArray();
            var initiator = BuildInitiatorAuthentication(claimsData);
            if (found.User.ResultValue == null)
            {
                return UserSignInHandlerResult.NewApproveButNoUserAccount(new ApproveButNoUserAccountData(definition.Value, claimsData, initiator, groups,
                    Array.Empty<ServerWideUserPermission>(), null));
            }

            var userAccountWithLogin = found.User.ResultValue.Value;
            var account = userAccountWithLogin.User;
            if (!account.State.IsVerified || !account.State.Item.IsActive)
            {
                return UserSignInHandlerResult.NewReject("The user account is not active");
            }

            var identity = this.userIdentityFactory.CreateRealIdentity(account, this.idProviderType,
                FSharpOption<UserLoginId>.Some(userAccountWithLogin.Login.UserLoginId), claimsData.idPId, groups);
            return UserSignInHandlerResult.NewApprove(new SigninApprovedData(account.UserId, identity, initiator,
                SigninLogin.NewExternal(userAccountWithLogin.Login, claimsData), groups));
        }
    }
}
