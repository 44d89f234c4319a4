using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Morph.Server.BusinessLogic.Services.Auth;
using System.Text.Encodings.Web;

namespace Morph.Server.WebConsole.Authentication;

public class EmsCookieAuthenticationOptions : AuthenticationSchemeOptions
{
}

/// <summary>
/// Authentication for browser pages: a challenge redirects to the login page, and forbidden
/// requests get a bare 403.
/// </summary>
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

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        return Task.FromResult(AuthenticateResult.NoResult());
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // Redirect to login page for web requests
        var request = Request.HttpContext.Request;
        // Only the path and query are kept, never the host, so after login the browser returns
        // within this site.
        var redirectUri = UriHelper.GetEncodedPathAndQuery(request);
        // The return address is escaped so that its own query string stays inside the returnUrl
        // parameter. The redirect is temporary so browsers do not cache it.
        Response.Redirect($"/account/login?returnUrl={Uri.EscapeDataString(redirectUri)}", permanent: false);
        return Task.CompletedTask;
    }

    protected override Task HandleForbiddenAsync(AuthenticationProperties properties)
    {
        Response.StatusCode = 403;
        return Task.CompletedTask;
    }
}
