/*
 * Accepts requests the host has already authenticated with Windows (NTLM/Negotiate), reading the
 * principal from the authentication object. The Authorization header is always removed first.
 * Success then requires the ActiveDirectory server feature to be enabled and the principal's
 * identity to be a WindowsIdentity. That identity must be authenticated and must not be guest,
 * system or anonymous. A successful result names the Windows account and carries no API
 * credential. The cast and the state check are virtual and can be overridden.
 */
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System;
using System.Runtime.Versioning;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors
{
    /// <summary>
    /// Executes <see cref="WindowsIdentityAuthentication"/>
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class WindowsIdentityAuthenticationExecutor
        : AuthenticationExecutorBase
        , IApiServerAuthenticationExecutor<WindowsIdentityAuthentication>
    {
        /// <summary>
        /// Supplies the server feature flags, including the ActiveDirectory switch.
        /// </summary>
        private readonly IServerFeaturesService _serverFeaturesService;

        public WindowsIdentityAuthenticationExecutor(
            IServerFeaturesService serverFeaturesService,
            IInitiatorContextFactory initiatorContextFactory) : base(initiatorContextFactory)
        {
            _serverFeaturesService = serverFeaturesService;
        }

        public Task<FSharpResult<RequestIdentity, AuthenticationError>> ExecuteAsync(
            ApiServerContext context,
            WindowsIdentityAuthentication authentication,
            CancellationToken cancellationToken)
        {
            // A missing principal counts as a caller error and throws, instead of returning a
            // Fail.
            if (authentication.ClaimsPrincipal == null)
            {
                throw new ArgumentNullException(nameof(authentication.ClaimsPrincipal));
            }

            // hide "Authorization: NTLM/Negotiate" header from logs
            context.AdaptedHttpRequest.Headers.TryRemove("Authorization", out StringValues authorization);

            // The header was already removed, so it is gone even from requests rejected here.
            if (!this._serverFeaturesService.IsFeatureEnabled(ServerFeature.ActiveDirectory))
            {
                return Fail("Server feature ActiveDirectory is disabled");
            }

            // A principal produced by another authentication scheme has a non-Windows identity and
            // fails here.
            if (!TryCastAuthentication(authentication.ClaimsPrincipal, out WindowsIdentity windowsIdentity))
            {
                return Fail("Wrong Windows User identity.");
            }

            if (IsWrongIdentityState(windowsIdentity))
            {
                return Fail("Wrong Windows User identity state.");
            }

            // The initiator is recorded under the Windows account name.
            var initiatorContext = BuildInitiatorContext(context.AdaptedHttpRequest, InitiatorAuthentication.NewWindowsIdentity(windowsIdentity.Name));
            return Succeed(initiatorContext, FSharpOption<ApiServerCredential>.None);
        }

        public virtual bool TryCastAuthentication(
            ClaimsPrincipal authenticationClaimsPrincipal,
            out WindowsIdentity windowsIdentity)
        {
            // An out parameter must be set on every path, so it starts as null for the false case.
            windowsIdentity = null;

            if (authenticationClaimsPrincipal.Identity is WindowsIdentity winIdentity)
            {
                windowsIdentity = winIdentity;
                return true;
            }
            return false;
        }

        public virtual bool IsWrongIdentityState(WindowsIdentity windowsIdentity)
        {
            // Any single flag rejects the identity.
            return !windowsIdentity.IsAuthenticated
                   || windowsIdentity.IsGuest
                   || windowsIdentity.IsSystem
                   || windowsIdentity.IsAnonymous;
        }
    }
}
