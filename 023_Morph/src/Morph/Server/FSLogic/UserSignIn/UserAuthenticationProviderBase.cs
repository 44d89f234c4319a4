/*
 * Handles sign-in for one request type. Authenticate casts the incoming request to TSignInRequest
 * and runs the subclass's ValidateLicense check first. It calls the subclass's HandleInternal only
 * when that check succeeds. A failed check instead returns a NotLicensed result that carries the
 * error text.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.UserSignIn
{
    [Serializable]
    [AbstractClass]
    public abstract class UserAuthenticationProviderBase<TSignInRequest> : IUserSignInHandler
        where TSignInRequest:SignInRequestBase
    {
        internal IdPType idProviderType;

        public IdPType IdProviderType => idProviderType;

        public async Task<UserSignInHandlerResult> Authenticate(SignInRequestBase signInRequest, SignInContext signinContext, CancellationToken cancellationToken)
        {
            // The cast throws InvalidCastException if the request is not a TSignInRequest.
            // ValidateLicense runs synchronously, before anything is awaited.
            var license = ValidateLicense((TSignInRequest) signInRequest, signinContext, cancellationToken);
            if (license.IsError) return UserSignInHandlerResult.NewNotLicensed(license.ErrorValue);
            return await HandleInternal((TSignInRequest) signInRequest, signinContext, cancellationToken);
        }

        public abstract Task<UserSignInHandlerResult> HandleInternal(TSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken);
        public abstract FSharpResult<Unit, string> ValidateLicense(TSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken);

        public abstract int Order { get; }

        public virtual Type KnownMessageType
        {
            get
            {
                var type = typeof(TSignInRequest);
                // A generic request type such as X<int> is reported as its open definition X<>. A
                // non-generic type is returned unchanged.
                return (type.IsGenericType) ? type.GetGenericTypeDefinition() : type;
            }
        }
    }
}
