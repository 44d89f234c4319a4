/*
 * Turns a Windows principal that the web host has already authenticated into a domain-user
 * identity and a request context. AuthenticateAsync only checks that the request carries Windows
 * claims, then delegates to BuildIdentity. BuildIdentity throws UnauthorizedException for an
 * unusable account and otherwise returns the identity and context. The initiator type is derived
 * from the current request's headers, so BuildIdentity needs a live HttpContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using JetBrains.Annotations;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authentication
{
    public class EmWindowsAuthentificationAuthProvider : IAuthProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        public EmWindowsAuthentificationAuthProvider(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public AuthProviderType SupportedProviderType => AuthProviderType.WindowsAccountName;

        /// <summary>
        /// Completes synchronously. Identity problems propagate as exceptions from BuildIdentity;
        /// requests without Windows claims get NotApplicable.
        /// </summary>
        public Task<AuthResult> AuthenticateAsync(AuthenticateRequestBase request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var requestTK = request;

            if (requestTK is AuthenticateByWindowClaimsRequest r)
            {
                var (identity, ctx) = BuildIdentity(r.WindowsPrincipal, _httpContextAccessor);

                var result = new AuthResult.Successfull(_httpContextAccessor.HttpContext.Connection.RemoteIpAddress, identity, ctx);
                
                return Task.FromResult<AuthResult>(result);
            }

            return Task.FromResult<AuthResult>(new AuthResult.NotApplicable("wrong type"));
        }
        internal static (MorphUserIdentityBase, UserProtoContext) BuildIdentity(ClaimsPrincipal windowsUser, IHttpContextAccessor httpContextAccessor)
        {
            if (windowsUser == null) throw new ArgumentNullException(nameof(windowsUser));

            var windowsIdentity = windowsUser.Identity as WindowsIdentity;

            if (windowsIdentity == null)
                throw new UnauthorizedException("Wrong Windows User identity.");

            // Authenticated guest, system and anonymous accounts are all refused with the same
            // message as a non-Windows identity.
            if (!windowsIdentity.IsAuthenticated || windowsIdentity.IsGuest || windowsIdentity.IsSystem || windowsIdentity.IsAnonymous)
                throw new UnauthorizedException("Wrong Windows User identity.");

            // No roles are assigned. The account SID and the values of all GroupSid claims are
            // copied onto the identity.
            var identity = new DomainUserIdentity(windowsIdentity.Name, new string[] { })
            {
                UserSid = windowsIdentity.User.Value,
                UserGroupsSid =
                        new List<string>(
                            windowsIdentity.Claims.Where(x => x.Type == ClaimTypes.GroupSid).Select(x => x.Value))
            };


            // The headers decide the initiator type, with UserRole.SpaceAccess as the role passed
            // in.
            var initiator = BusinessLogic.Services.Auth.RequestInitiatorTypeBuilder.Build(httpContextAccessor.HttpContext.Request.Headers, UserRole.SpaceAccess);
            var authentication = InitiatorAuthentication.NewWindowsIdentity(windowsIdentity.Name);

            var ctx = new UserProtoContext(initiator, authentication);

            return (identity, ctx);
        }

       
    }
}
