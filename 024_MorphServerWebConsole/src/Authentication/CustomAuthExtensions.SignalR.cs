using Microsoft.AspNetCore.Authentication;

namespace Morph.Server.WebConsole.Authentication;

public static partial class CustomAuthExtensions
{
    public static AuthenticationBuilder AddSignalRAuth(this AuthenticationBuilder builder,
        Action<SignalRAuthenticationOptions>? configureOptions)
    {
        return builder.AddScheme<SignalRAuthenticationOptions,
            SignalRAuthenticationHandler>("signalr", "SIGNALR", configureOptions);
    }
}
