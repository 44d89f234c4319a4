/*
 * Authenticates SignalR connections under the "signalr" scheme. The token is looked for first in
 * the query string, then in a Bearer Authorization header, then in the custom auth header. When
 * there is no token, the request passes as an anonymous principal instead of failing. A token the
 * auth service accepts yields a principal built from the session's user identity, plus session key
 * and session id claims. Any other token fails authentication.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.WebConsole.Extensions;

namespace Morph.Server.WebConsole.Authentication;

public class SignalRAuthenticationHandler : AuthenticationHandler<SignalRAuthenticationOptions>
{
    private readonly IAuthService _authService;
    private readonly IInitiatorContextFactory _initiatorContextFactory;

    public SignalRAuthenticationHandler(IAuthService authService, IOptionsMonitor<SignalRAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder, IInitiatorContextFactory initiatorContextFactory) : base(options, logger, encoder)
    {
        _authService = authService;
        _initiatorContextFactory = initiatorContextFactory;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string authToken = null;

        if (Request.Query.TryGetValue("X-TordaNix-Auth", out var queryAuthValues))
        {
            authToken = queryAuthValues.FirstOrDefault();
        }

        // The first non-blank source wins. Later sources are read only while authToken is still
        // null or whitespace.
        if (string.IsNullOrWhiteSpace(authToken) && Request.Headers.TryGetValue("Authorization", out var headerAuthValues))
        {
            var authHeader = headerAuthValues.FirstOrDefault();
            // The scheme prefix match ignores case, so "bearer abc " passes. Removing the seven
            // prefix characters and trimming leaves "abc".
            if (!string.IsNullOrWhiteSpace(authHeader) && authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                authToken = authHeader.Substring("Bearer ".Length).Trim();
            }
        }
        
        if (string.IsNullOrWhiteSpace(authToken) && Request.Headers.TryGetValue("X-TordaNix-Auth", out var headerXAuthValues))
        {
            authToken = headerXAuthValues.FirstOrDefault();
        }

        // Missing credentials are not a failure. The ticket carries the anonymous principal that
        // CreateFromAnonymousRequest builds from the request details.
        if (string.IsNullOrWhiteSpace(authToken))
        {
            var requestDetailsAnonymous = Context.GetRequestDetails();
            var initiatorContextAnonymous = _initiatorContextFactory.CreateFromAnonymousRequest(requestDetailsAnonymous);
            return Task.FromResult(AuthenticateResult.Success(
                new AuthenticationTicket(initiatorContextAnonymous.ClaimsPrincipal,
                    new AuthenticationProperties(), "signalr")));
        }

        var requestDetails = Context.GetRequestDetails();

        // On success, the session supplies the user identity through the initiator context
        // factory. The raw token and the session Id are then added to that identity as claims.
        if (_authService.TryAuthenticateAndRenew(authToken, requestDetails, out var session))
        {
            var morphIdentity = _initiatorContextFactory.BuildFromSession(requestDetails, session).UserIdentity;
            
            var principal = new ClaimsPrincipal((MorphUserIdentityBase)(object)morphIdentity);
            
            if (principal.Identity is ClaimsIdentity claimsIdentity)
            {
                claimsIdentity.AddClaim(new Claim(CustomIdentityClaims.SessionKey, authToken));
                claimsIdentity.AddClaim(new Claim(CustomIdentityClaims.SessionId, session.Id.AsString()));
            }

            return Task.FromResult(AuthenticateResult.Success(
                new AuthenticationTicket(principal, new AuthenticationProperties(), "signalr")));
        }
        
        // A token that is present but rejected fails; it does not fall back to anonymous.
        return Task.FromResult(AuthenticateResult.Fail("Invalid SignalR token"));
    }
}
