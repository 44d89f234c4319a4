using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.UserSignIn
{
    /// <summary>
    /// The password sign-in of the internal identity provider. The request token must be one the
    /// server gave out (it is spent here); the user must have an internal identity that is not
    /// locked; the client proves the password with the hex SHA-256 of (the stored password hash,
    /// the request token, its seed), the stored hash being the lower-case hex SHA-256 of the
    /// password that setting the password keeps encrypted. A wrong password is counted by the
    /// sign-in registration, which locks the account at its threshold.
    /// </summary>
    public sealed class IntIdPPwdAuthenticationProvider : UserAuthenticationProviderBase<IntIdPasswordSignInRequest>
    {
        private const string WrongCredentials = "Wrong user name or password";

        private readonly IIdentityManagementDbContext dbContext;
        private readonly ICryptoUtil cryptoUtil;
        private readonly IDbSignatureKeyConfiguration signatureKeyConfiguration;
        private readonly IRequestOneTimeTokenService requestOneTimeTokenService;
        private readonly IIntIdPEnabledStateProvider intIdPEnabledStateProvider;
        private readonly IIdPSignInRegistrationService signInRegistrationService;

        public IntIdPPwdAuthenticationProvider(IIdentityManagementDbContext dbContext, ICryptoUtil cryptoUtil, IDbSignatureKeyConfiguration signatureKeyConfiguration,
            IRequestOneTimeTokenService requestOneTimeTokenService, IIntIdPEnabledStateProvider intIdPEnabledStateProvider,
            IIdPSignInRegistrationService signInRegistrationService)
        {
            this.idProviderType = IdPType.IntIdPPwd;
            this.dbContext = dbContext;
            this.cryptoUtil = cryptoUtil;
            this.signatureKeyConfiguration = signatureKeyConfiguration;
            this.requestOneTimeTokenService = requestOneTimeTokenService;
            this.intIdPEnabledStateProvider = intIdPEnabledStateProvider;
            this.signInRegistrationService = signInRegistrationService;
        }

        public override int Order => 0;

        /// <summary>No server feature licenses the internal identity provider apart.</summary>
        public override FSharpResult<Unit, string> ValidateLicense(IntIdPasswordSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken) =>
            FSharpResult<Unit, string>.NewOk(null);

        public override async Task<UserSignInHandlerResult> HandleInternal(IntIdPasswordSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken)
        {
            var license = ValidateLicense(signInRequest, signinContext, cancellationToken);
            if (license.IsError)
            {
                return UserSignInHandlerResult.NewNotLicensed(license.ErrorValue);
            }

            if (!this.intIdPEnabledStateProvider.IsEnabled())
            {
                return UserSignInHandlerResult.NewReject("Sign-in with a password is disabled");
            }

            if (string.IsNullOrEmpty(signInRequest.RequestToken) || !this.requestOneTimeTokenService.CheckAndRepay(signInRequest.RequestToken, FSharpOption<string>.None))
            {
                return UserSignInHandlerResult.NewReject("The sign-in request has expired. Please try again");
            }

            if (string.IsNullOrWhiteSpace(signInRequest.UserName) || string.IsNullOrEmpty(signInRequest.Password))
            {
                return UserSignInHandlerResult.NewReject(WrongCredentials);
            }

            Models.IdentitiesEntities.UserAccountEntity account;
            Models.IdentitiesEntities.IntIdentityEntity identity;
            using (var scope = this.dbContext.CreateScope())
            {
                var foundAccount = scope.UsersRepository.GetByUserName(UserName.FromString(signInRequest.UserName.Trim()));
                if (foundAccount == null)
                {
                    return UserSignInHandlerResult.NewReject(WrongCredentials);
                }

                account = foundAccount.Value;
                var foundIdentity = scope.UserIntIdentitiesRepository.GetUserIntIdentity(account.UserId);
                if (foundIdentity == null)
                {
                    return UserSignInHandlerResult.NewReject(WrongCredentials);
                }

                identity = foundIdentity.Value;
            }

            if (!account.State.IsVerified || !account.State.Item.IsActive)
            {
                return UserSignInHandlerResult.NewReject("The user account is not active");
            }

            if (identity.AccountLockoutTime != null)
            {
                return UserSignInHandlerResult.NewReject("The user account is locked");
            }

            var storedHash = this.cryptoUtil.DecryptAes256StringSalted(identity.PasswordHash, this.signatureKeyConfiguration.GetInternalIdPHashCryptKey());
            var expected = HexSha256(storedHash + signInRequest.RequestToken + signInRequest.ClientSeed);
            var now = DateTime.UtcNow;
            if (!string.Equals(expected, signInRequest.Password, StringComparison.OrdinalIgnoreCase))
            {
                var isAdminUser = account.UserPermissionConfiguration != null && account.UserPermissionConfiguration.ServerAdminViaWeb;
                await this.signInRegistrationService.RegisterWrongPasswordAttemptAsync(null, new IntIdPWrongPasswordEventData(account, now, isAdminUser), cancellationToken)
                    .ConfigureAwait(false);
                return UserSignInHandlerResult.NewReject(WrongCredentials);
            }

            var groups = Array.Empty<UserGroupId>();
            var userIdentity = new RealUserIdentity(account.UserName, account.UserId, groups, IdPType.IntIdPPwd, WellKnownIdPId.IntIdPId, account.FullName, account.Email);
            return UserSignInHandlerResult.NewApprove(new SigninApprovedData(account.UserId, userIdentity,
                InitiatorAuthentication.NewUserPassword(account.UserName.AsString()), SigninLogin.NewInternal(account.UserName), groups));
        }

        private static string HexSha256(string text)
        {
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
