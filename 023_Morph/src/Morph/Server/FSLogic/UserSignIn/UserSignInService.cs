using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.UserSignIn
{
    /// <summary>
    /// Signs users in: the request goes to the sign-in handler whose KnownMessageType is the
    /// request's type (the lowest Order first where several take it, the next where one finds the
    /// request not applicable); an approved sign-in gets the
    /// user's effective permissions for the sign-in scope and a session from the session service,
    /// whose token the result carries. Every other answer is a failed sign-in with a reason the
    /// user may see.
    /// </summary>
    public sealed class UserSignInService : IUserSignInService
    {
        private readonly IUserSignInHandler[] handlers;
        private readonly IUserSessionService userSessionService;
        private readonly IEffectivePermissionsEvaluatorFactory effectivePermissionsEvaluatorFactory;
        private readonly IIdentityManagementDbContext dbContext;
        private readonly IEventBusPipe<UserSignInService> eventBusPipe;
        private readonly IdentityManagement.IServiceUsersCollection serviceUsers;

        public UserSignInService(IEnumerable<IUserSignInHandler> handlers, IUserSessionService userSessionService,
            IEffectivePermissionsEvaluatorFactory effectivePermissionsEvaluatorFactory, IIdentityManagementDbContext dbContext,
            IEventBusPipe<UserSignInService> eventBusPipe, IdentityManagement.IServiceUsersCollection serviceUsers = null)
        {
            this.serviceUsers = serviceUsers;
            this.handlers = handlers.OrderBy(x => x.Order).ToArray();
            this.userSessionService = userSessionService;
            this.effectivePermissionsEvaluatorFactory = effectivePermissionsEvaluatorFactory;
            this.dbContext = dbContext;
            this.eventBusPipe = eventBusPipe;
        }

        private static UserSignInResult Failed(string reason) => UserSignInResult.NewFailed(new UserSigninFailed(reason));

        public async Task<UserSignInResult> SignInAsync(SignInRequestBase signInRequest, SignInContext signInContext, CancellationToken cancellationToken)
        {
            if (signInRequest == null) throw new ArgumentNullException(nameof(signInRequest));
            if (signInContext == null) throw new ArgumentNullException(nameof(signInContext));

            var requestType = signInRequest.GetType();
            UserSignInHandlerResult handlerResult = UserSignInHandlerResult.NotApplicable;
            foreach (var handler in this.handlers.Where(x => x.KnownMessageType == requestType
                || (requestType.IsGenericType && x.KnownMessageType == requestType.GetGenericTypeDefinition())))
            {
                try
                {
                    handlerResult = await handler.Authenticate(signInRequest, signInContext, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    handlerResult = UserSignInHandlerResult.NewFailure(ex);
                }

                if (handlerResult.Tag != UserSignInHandlerResult.Tags.NotApplicable) break;
            }

            if (handlerResult.Tag == UserSignInHandlerResult.Tags.NotApplicable)
            {
                return Failed("This sign-in method is not supported");
            }

            switch (handlerResult)
            {
                case UserSignInHandlerResult.Approve approve:
                    return await OpenSessionAsync(approve.Item, signInRequest.KeepSignedIn, signInContext).ConfigureAwait(false);
                case UserSignInHandlerResult.Reject reject:
                    return Failed(reject.UserVisibleReason);
                case UserSignInHandlerResult.NotLicensed notLicensed:
                    return Failed(notLicensed.Message);
                case UserSignInHandlerResult.Failure failure:
                    this.eventBusPipe.LogException(failure.Item, "Sign-in failed");
                    return Failed("Unable to sign in. Please try again later");
                default:
                    return Failed("Unable to sign in");
            }
        }

        private async Task<UserSignInResult> OpenSessionAsync(SigninApprovedData approved, bool keepSignedIn, SignInContext signInContext)
        {
            Models.IdentitiesEntities.UserAccountEntity account;
            using (var scope = this.dbContext.CreateScope())
            {
                // A service account (the shared account of the space password sign-in) is not stored.
                var found = scope.UsersRepository.GetById(approved.UserId) ?? this.serviceUsers?.TryGetUser(approved.UserId);
                if (found == null)
                {
                    return Failed("The user account is not found");
                }

                account = found.Value;
            }

            var permissions = await this.effectivePermissionsEvaluatorFactory.Create()
                .EvaluateAsync(approved.Identity, account, signInContext.SignInScope).ConfigureAwait(false);
            var userProtoContext = new UserProtoContext(signInContext.InitiatorType, approved.InitiatorAuthentication);
            var succeeded = new IdPSucceededSigninData(account, approved.SigninLogin, DateTime.UtcNow);
            var session = this.userSessionService.OpenSession(new OpenUserSessionRequest(signInContext, userProtoContext, approved.Identity, permissions,
                succeeded, keepSignedIn));
            return UserSignInResult.NewSuccess(new UserSignInSucceeded(session.Item1, session.Item2, session.Item1.ValidTillUtc, keepSignedIn));
        }
    }
}
