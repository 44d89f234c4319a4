/*
 * Claim types that SignalRAuthenticationHandler adds to hold the session token and the session id.
 */
namespace Morph.Server.WebConsole.Authentication;

public static class CustomIdentityClaims
{
    public const string SessionKey = "em:session_key";
    public const string SessionId = "em:session_id";
}
