/*
 * A single name used for both the API key header and the site cookie.
 */
namespace Morph.Server.WebConsole.Authentication;

public static class AuthConstants
{
    public const string ApiKeyHeaderName = "X-TordaNix-Auth";
    public const string SiteCookieName = "X-TordaNix-Auth";
}
