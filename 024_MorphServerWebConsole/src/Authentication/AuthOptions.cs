/*
 * Both constants share one name, used as header, cookie and query key.
 */
namespace Morph.Server.WebConsole.Authentication
{
    public static class AuthOptions
    {
        public const string ApiKeyHeaderName = "X-TordaNix-Auth";
        public const string SiteCookieName = "X-TordaNix-Auth";
    }
}
