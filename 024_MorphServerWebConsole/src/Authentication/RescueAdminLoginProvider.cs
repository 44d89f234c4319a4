/*
 * Logs the administrator in with a rescue token instead of a password, for local connections only.
 * AuthenticateAsync checks the request type and whether the connection is local. It then hands the
 * rescue token and request token to IAdminRescueAuthService.Redeem. An Ok result becomes an admin
 * identity via BuildOKResult and is logged as a warning. An error is logged and returned as Failed
 * with the service's message.
 */
using System;
using System.Collections.Immutable;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Http;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth.AdminRescueAuth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Extensions;

namespace Morph.Server.WebConsole.Authentication
{
    public sealed class RescueAdminLoginProvider : IAuthProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IEventBusPipe<RescueAdminLoginProvider> _eventBusPipe;
        private readonly IAdminRescueAuthService _adminRescueAuthService;

        public RescueAdminLoginProvider(IHttpContextAccessor httpContextAccessor, IEventBusPipe<RescueAdminLoginProvider> eventBusPipe, IAdminRescueAuthService adminRescueAuthService)
        {
            _httpContextAccessor = httpContextAccessor;
            _eventBusPipe = eventBusPipe;
            _adminRescueAuthService = adminRescueAuthService;
        }
        
        public async Task<AuthResult> AuthenticateAsync(AuthenticateRequestBase r, CancellationToken cancellationToken)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));

            var requestTK = r;

            // Any other request type gets NotApplicable. A null RescueToken throws instead of
            // producing a Failed result.
            if (requestTK is AuthenticateRescueAdminLoginRequest request)
            {
                if (request.RescueToken == null)
                    throw new ArgumentNullException(nameof(request.RescueToken));

                // The locality check runs before Redeem, so the rescue service is not called for
                // remote requests.
                var isLocalConnection = _httpContextAccessor.HttpContext.IsLocal();
                if (!isLocalConnection)
                {
                    return new AuthResult.Failed("Administrator rescue login allowed from localhost only");
                }

                // The result is either Ok or carries ErrorValue, and that same text goes into both
                // the error log and the Failed result.
                var result = await _adminRescueAuthService.Redeem(request.RescueToken, request.RequestToken, cancellationToken);

                if (result.IsOk)
                {
                    return BuildOKResult();
                }

                _eventBusPipe.LogError($"Admin rescue login failed: {result.ErrorValue}");
                return new AuthResult.Failed(result.ErrorValue);
            }

            return new AuthResult.NotApplicable("Wrong request type for selected provider.");
        }

        public AuthProviderType SupportedProviderType => AuthProviderType.RescueAdminLogin;

        [MustUseReturnValue]
        private AuthResult BuildOKResult()
        {
            // The user name is fixed. The identity is tagged with provider type RescueAdminLogin
            // rather than LocalUser. The initiator is a Web user with the Admin role regardless of
            // headers, and authentication is recorded as a user-password login.
            var userName = "Administrator";
            var identity = new LocalUserIdentity(AuthProviderType.RescueAdminLogin, userName, new[] { "Admin" });

            var initiator = InitiatorType.NewUser(new UserInitiatorDetail(InitiatorUserSubtype.Web, UserRole.Admin));
            var authentication = InitiatorAuthentication.NewUserPassword(userName);

            var ctx = new UserProtoContext(initiator, authentication);

            // This warning is written on every successful rescue login, before the result is
            // built.
            _eventBusPipe.LogWarn($"Admin rescue login. The session opened through the Server Monitor.");
            var r = new AuthResult.Successfull(_httpContextAccessor.HttpContext.Connection.RemoteIpAddress, identity, ctx);

            return r;
        }
    }
}
