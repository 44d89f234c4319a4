namespace Morph.Server.WebConsole.Helper;

/// <summary>
/// Absolute URI for a named MVC route (e.g. download links). Root-relative URIs break remote clients (CLI).
/// </summary>
public interface IUriRouteBuilder
{
    /// <summary>
    /// Returns an absolute URI built from the incoming request, since a root-relative path cannot
    /// be resolved by remote clients.
    /// </summary>
    string BuildRouteAbsoluteUri(HttpRequest request, string routeName, object route);
}
