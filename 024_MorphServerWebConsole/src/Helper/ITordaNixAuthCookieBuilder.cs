/*
 * Builds an auth cookie from a token, its expiry and keep-signed-in choice.
 */
namespace Morph.Server.WebConsole.Helper;

public interface ITordaNixAuthCookieBuilder
{
    TordaNixAuthCookieBuilder.Cookie Build(string token, DateTime tokenExpiration, bool keepSignedIn);
}
