/*
 * Turns a Windows principal that the web host has already authenticated into a domain-user
 * identity and context. No password is checked here. AuthenticateAsync only tests the request
 * type. BuildIdentity either returns the identity pair or throws UnauthorizedException when the
 * principal is not a usable Windows account. The initiator is fixed to a Web user with the
 * SpaceAccess role, whatever the request headers say.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authentication
{
    public class EmWebForcedWindowsAuthentificationAuthProvider : IAuthProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        public EmWebForcedWindowsAuthentificationAuthProvider(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public AuthProviderType SupportedProviderType => AuthProviderType.WebForcedWindowsAuthentication;

        /// <summary>
        /// Runs synchronously. An unusable identity surfaces as an exception from BuildIdentity,
        /// not as a Failed result; any other request type gets NotApplicable.
        /// </summary>
        public Task<AuthResult> AuthenticateAsync(AuthenticateRequestBase request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            
            var requestTK = request;

            if (requestTK is AuthenticateByWindowClaimsRequest req)
            {
                var (user, ctx) = BuildIdentity(req.WindowsPrincipal, _httpContextAccessor);
                return Task.FromResult<AuthResult>(new AuthResult.Successfull(_httpContextAccessor.HttpContext.Connection.RemoteIpAddress, user, ctx));
            }

            return Task.FromResult<AuthResult>(new AuthResult.NotApplicable("wrong type"));
        }

        internal static (MorphUserIdentityBase, UserProtoContext) BuildIdentity(ClaimsPrincipal windowsUser, IHttpContextAccessor httpContextAccessor)
        {
            if (windowsUser == null) throw new ArgumentNullException(nameof(windowsUser));

            var windowsIdentity = windowsUser.Identity as WindowsIdentity;

            if (windowsIdentity == null)
                throw new UnauthorizedException("Wrong Windows User identity.");

            // Guest, system and anonymous accounts are refused even when authenticated, with the
            // same message as a principal whose identity is not a WindowsIdentity.
            if (!windowsIdentity.IsAuthenticated || windowsIdentity.IsGuest || windowsIdentity.IsSystem || windowsIdentity.IsAnonymous)
                throw new UnauthorizedException("Wrong Windows User identity.");

            // The role list is empty. UserSid is the account SID, and UserGroupsSid collects the
            // value of every GroupSid claim on the identity.
            var identity = new DomainUserIdentity(windowsIdentity.Name, new string[] { })
            {
                UserSid = windowsIdentity.User.Value,
                UserGroupsSid =
                        new List<string>(
                            windowsIdentity.Claims.Where(x => x.Type == ClaimTypes.GroupSid).Select(x => x.Value))
            };

            // The initiator is built directly rather than from request headers: Web subtype,
            // SpaceAccess role.
            var initiator = InitiatorType.NewUser(new UserInitiatorDetail(InitiatorUserSubtype.Web, UserRole.SpaceAccess));
            var authentication = InitiatorAuthentication.NewWindowsIdentity(windowsIdentity.Name);

            var ctx = new UserProtoContext(initiator, authentication);

            return (identity, ctx);
        }

       
    }
}
