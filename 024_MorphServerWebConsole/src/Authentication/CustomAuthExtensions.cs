/*
 * Registers the web console's authentication schemes on an AuthenticationBuilder, and each one is
 * opt-in. The "apiSite" scheme uses ApiKeyAuthenticationHandler and the "cookie" scheme uses
 * EmsCookieAuthenticationHandler. Windows Negotiate is registered with an OnAuthenticated hook
 * that can reject NTLM logins according to server settings, but exempts a local admin rescue path.
 * A "Windows" policy scheme forwards to the scheme named "Negotiate", so it only works if
 * AddWindowsNegotiateAuth is also called.
 */
using System.Net;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.WebConsole.Authentication;

public static partial class CustomAuthExtensions
{
    public static AuthenticationBuilder AddApiKeyAuth(this AuthenticationBuilder builder,
        Action<ApiKeyAuthenticationOptions>? configureOptions)
    {
        // Policies and authorize attributes select this scheme by the name "apiSite". "API KEY" is
        // only its display name.
        return builder.AddScheme<ApiKeyAuthenticationOptions,
            ApiKeyAuthenticationHandler>("apiSite", "API KEY", configureOptions);
    }

    public static AuthenticationBuilder AddCustomCookieAuth(this AuthenticationBuilder builder,
        Action<EmsCookieAuthenticationOptions>? configureOptions)
    {
        return builder.AddScheme<EmsCookieAuthenticationOptions,
            EmsCookieAuthenticationHandler>("cookie", "COOKIE", configureOptions);
    }

    public static AuthenticationBuilder AddWindowsNegotiateAuth(this AuthenticationBuilder builder)
    {
        return builder.AddNegotiate(options =>
        {
            options.Events = new NegotiateEvents
            {
                OnAuthenticated = context =>
                {
                    var httpContext = context.HttpContext;
                    var path = httpContext.Request.Path.Value ?? "";
                    var isLocalRequest = httpContext.Connection.RemoteIpAddress?.Equals(IPAddress.Loopback) == true ||
                                         httpContext.Connection.RemoteIpAddress?.Equals(IPAddress.IPv6Loopback) == true;
                    // A local admin rescue login skips the NTLM check, so it still works when NTLM
                    // is disabled. The path is compared exactly, ignoring case, and with its
                    // leading slash.
                    if (path.Equals("/api/v1/auth/external/windows/admin-rescue-login", StringComparison.OrdinalIgnoreCase) &&
                        isLocalRequest)
                    {
                        // Returning without calling Fail leaves the Negotiate result as a success,
                        // whether the handshake was NTLM or Kerberos.
                        return Task.CompletedTask;
                    }

                    // The settings are looked up on every authenticated request rather than
                    // captured at registration. If no ISettingsManager is registered, or its
                    // settings are null, NTLM is treated as allowed.
                    var settingsManager = httpContext.RequestServices.GetService<ISettingsManager>();
                    var disableNtlm = settingsManager?.CurrentSettings?.DisableNtlmAuthentication ?? false;
                    // Only the "NTLM" authentication type is refused. A Kerberos identity, or one
                    // with a null AuthenticationType, makes the comparison something other than
                    // true and passes.
                    if (disableNtlm && context.Principal?.Identity?.AuthenticationType?.Equals("NTLM", StringComparison.OrdinalIgnoreCase) ==
                        true)
                    {
                        // Fail turns this handshake into an authentication failure that carries
                        // this message.
                        context.Fail("NTLM authentication is disabled. Please use Kerberos authentication.");
                    }

                    return Task.CompletedTask;
                }
            };
        });
    }

    public static AuthenticationBuilder AddWindowsAuthPolicy(this AuthenticationBuilder builder)
    {
        // ForwardDefault already routes every operation, including forbid, to Negotiate. The
        // explicit authenticate and challenge settings pin those two operations to the same
        // target.
        return builder.AddPolicyScheme("Windows", "Windows Authentication", options =>
        {
            options.ForwardDefault = "Negotiate";
            options.ForwardAuthenticate = "Negotiate";
            options.ForwardChallenge = "Negotiate";
        });
    }
}
