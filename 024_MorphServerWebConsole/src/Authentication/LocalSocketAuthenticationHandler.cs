using System.Net.Sockets;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Connections.Features;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Morph.Server.WebConsole.Authentication;

/// <summary>
/// Stand-in for the Windows sign-in of a local caller (the "Windows" scheme, Negotiate) where Windows has none
/// (Linux): a request that came over the server's administration socket (a Unix domain socket in a folder of the
/// server's user alone, so that only that user or root can connect) is signed in as the server's user of this
/// machine (MACHINE\user); any other request gets no result, and the challenge answers 401.
/// </summary>
public class LocalSocketAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public LocalSocketAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    {
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (Context.Features.Get<IConnectionSocketFeature>()?.Socket?.AddressFamily != AddressFamily.Unix)
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var name = Environment.MachineName + "\\" + Environment.UserName;
        var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, name), new Claim(ClaimTypes.NameIdentifier, name) }, "UnixSocket");
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}
