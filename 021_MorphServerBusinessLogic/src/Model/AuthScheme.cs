/*
 * String constants naming authentication schemes: cookie, API site, SignalR.
 */
namespace Morph.Server.BusinessLogic.Model;

public class AuthScheme
{
   public const string WebSiteCookie = "cookie";
   public const string ApiSite = "apiSite";
   public const string SignalR = "signalr";
}
