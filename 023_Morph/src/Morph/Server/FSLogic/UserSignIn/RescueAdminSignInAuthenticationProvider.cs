using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.UserSignIn
{
    /// <summary>
    /// The administrator rescue sign-in (the local administrator, via the rescue route of the monitor): the rescue
    /// token is redeemed with the request token it was issued for, and the request token is spent. The user is the
    /// account that the rescue login of the caller links; where none does, an account is made for the caller as a
    /// server administrator, with that login (so on a new server the rescue login makes the first administrator).
    /// </summary>
    public sealed class RescueAdminSignInAuthenticationProvider : UserAuthenticationProviderBase<RescueAdminSignInRequest>
    {
        private readonly IAdminRescueAuthService adminRescueAuthService;
        private readonly IRequestOneTimeTokenService requestOneTimeTokenService;
        private readonly IIdentityManagementDbContext dbContext;
        private readonly IEventBusPipe<RescueAdminSignInAuthenticationProvider> eventBusPipe;

        public RescueAdminSignInAuthenticationProvider(IAdminRescueAuthService adminRescueAuthService, IRequestOneTimeTokenService requestOneTimeTokenService,
            IIdentityManagementDbContext dbContext, IEventBusPipe<RescueAdminSignInAuthenticationProvider> eventBusPipe)
        {
            this.idProviderType = IdPType.RescueLogin;
            this.adminRescueAuthService = adminRescueAuthService;
            this.requestOneTimeTokenService = requestOneTimeTokenService;
            this.dbContext = dbContext;
            this.eventBusPipe = eventBusPipe;
        }

        public override int Order => 0;

        /// <summary>No server feature licenses the rescue login apart.</summary>
        public override FSharpResult<Unit, string> ValidateLicense(RescueAdminSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken) =>
            FSharpResult<Unit, string>.NewOk(null);

        public override async Task<UserSignInHandlerResult> HandleInternal(RescueAdminSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken)
        {
            if (signInRequest.RescueToken == null)
                throw new ArgumentNullException(nameof(signInRequest.RescueToken));

            var redeemed = await this.adminRescueAuthService.Redeem(signInRequest.RescueToken, signInRequest.RequestToken, cancellationToken).ConfigureAwait(false);
            if (redeemed.IsError)
            {
                this.eventBusPipe.LogError($"Admin rescue login failed: {redeemed.ErrorValue}");
                return UserSignInHandlerResult.NewReject(redeemed.ErrorValue);
            }

            if (!this.requestOneTimeTokenService.CheckAndRepay(signInRequest.RequestToken, FSharpOption<string>.None))
            {
                return UserSignInHandlerResult.NewReject("The sign-in request has expired. Please try again");
            }

            var claims = redeemed.ResultValue;
            UserAccountEntity account;
            UserLoginEntity login;
            using (var scope = this.dbContext.CreateScope())
            {
                var logins = scope.UserLoginsRepository.QueryUserLogins(new QueryUserLoginsDbRequest(WellKnownIdPId.RescueLogin,
                    FSharpOption<StrictIdPObjectId>.Some(claims.userObjectId), FSharpOption<DeferredIdPObjectId>.None));
                if (logins.Length > 0)
                {
                    login = logins[0];
                    var found = scope.UsersRepository.GetById(login.UserId);
                    if (found == null)
                    {
                        return UserSignInHandlerResult.NewReject("The user account is not found");
                    }

                    account = found.Value;
                }
                else
                {
                    var userName = UserName.FromString(claims.userFqn);
                    if (scope.UsersRepository.GetByUserName(userName) != null)
                    {
                        return UserSignInHandlerResult.NewReject($"A user account named '{claims.userFqn}' exists without this rescue login");
                    }

                    var userId = UserId.GenerateNew();
                    account = scope.UsersRepository.CreateUser(new CreateUserAccountDbRequest(userId,
                        new UserAccountContent(userName, FSharpOption<string>.Some(claims.displayName), null,
                            FSharpOption<string>.Some("Created automatically on Admin Rescue login"), UserAccountState.Active),
                        claims.userFqn.ToLowerInvariant(), new UserPermissionConfiguration(new[] { ServerWideUserPermission.ServerAdminViaWeb })));
                    login = scope.UserLoginsRepository.AddUserLogin(new AddUserLoginDbRequest(WellKnownIdPId.RescueLogin, userId, UserLoginId.GenerateNew(),
                        FSharpOption<StrictIdPObjectId>.Some(claims.userObjectId), claims.userDeferredObjectId, null, claims.userFqn,
                        UserAccountRef.NewUserAccountRef(userName, userId)));
                    scope.Commit();
                }
            }

            this.eventBusPipe.LogWarn($"Admin rescue login of '{claims.userFqn}'. The session opened through the rescue route.");
            var groups = Array.Empty<UserGroupId>();
            var identity = new RealUserIdentity(account.UserName, account.UserId, groups, IdPType.RescueLogin, WellKnownIdPId.RescueLogin, account.FullName, account.Email);
            return UserSignInHandlerResult.NewApprove(new SigninApprovedData(account.UserId, identity, InitiatorAuthentication.NewRescueLogin(claims.userFqn),
                SigninLogin.NewExternal(login, claims), groups));
        }
    }
}
