/*
 * Authenticates page requests from the site cookie. The cookie value is passed with the request
 * details to IAuthService.TryAuthenticateAndRenew, and a valid session is turned into an initiator
 * context. That context is stored in HttpContext.Items, and a ticket is issued for its principal
 * under this scheme's name. Challenges redirect the browser to the login page with a return URL,
 * while forbidden requests get a bare 403.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.Extensions;
using System.Text.Encodings.Web;

namespace Morph.Server.WebConsole.Authentication;

public class EmsCookieAuthenticationOptions : AuthenticationSchemeOptions
{
}

public class EmsCookieAuthenticationHandler : AuthenticationHandler<EmsCookieAuthenticationOptions>
{
    private readonly IAuthService _authService;

    public EmsCookieAuthenticationHandler(
        IAuthService authService,
        IOptionsMonitor<EmsCookieAuthenticationOptions> options,
        ILoggerFactory logger, UrlEncoder encoder) : base(options, logger, encoder)
    {
        _authService = authService;
    }

    /// <summary>
    /// Signs the page request in from the site cookie as the AuthenticateBy* filters do (which run only after the
    /// authorization middleware that asks this scheme), keeping the initiator context where they keep it.
    /// </summary>
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var details = Context.GetRequestDetails();
        // Thanks to short-circuiting, the session is checked and renewed only when the cookie
        // exists and is not blank. Renewal therefore happens during authentication, even if
        // authorization rejects the request later.
        if (!Request.Cookies.TryGetValue(AuthOptions.SiteCookieName, out var apiKey) || string.IsNullOrWhiteSpace(apiKey) ||
            !_authService.TryAuthenticateAndRenew(apiKey, details, out var session))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var initiatorContext = Context.RequestServices.GetRequiredService<IInitiatorContextFactory>().BuildFromSession(details, session);
        Context.Items["InitiatorContext"] = initiatorContext;
        // The ticket is issued under Scheme.Name, which is "cookie" when the scheme is registered
        // through AddCustomCookieAuth.
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(initiatorContext.ClaimsPrincipal, Scheme.Name)));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // Redirect to login page for web requests
        var request = Request.HttpContext.Request;
        // Only the encoded path and query are kept, not the host. EscapeDataString then escapes
        // them again so they stay inside the returnUrl value: for example, /spaces/a?x=1 becomes
        // returnUrl=%2Fspaces%2Fa%3Fx%3D1.
        var redirectUri = UriHelper.GetEncodedPathAndQuery(request);
        Response.Redirect($"/account/login?returnUrl={Uri.EscapeDataString(redirectUri)}", permanent: false);
        return Task.CompletedTask;
    }

    protected override Task HandleForbiddenAsync(AuthenticationProperties properties)
    {
        // Only the status code is set, with no body and no redirect.
        Response.StatusCode = StatusCodes.Status403Forbidden;
        return Task.CompletedTask;
    }
}
