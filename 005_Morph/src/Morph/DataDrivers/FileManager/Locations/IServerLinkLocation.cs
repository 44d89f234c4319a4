using Morph.CSContracts.ServerLink;

namespace Morph.DataDrivers.FileManager.Locations;

/// <summary>
/// Location reached through a server link.
/// </summary>
public interface IServerLinkLocation
{
    /// <summary>
    /// whether provided server link matches
    /// </summary>
    bool Matches(ServerLink serverLink);

    /// <summary>
    /// resolver
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="connectionProvider"></param>
    void UseServerLinkProvider(FileManagerEngine.ServerLinkProvider provider, MorphServer.IServerConnectionProvider connectionProvider);

    /// <summary>
    /// original server link
    /// </summary>
    void SetOriginalServerLink(ServerLink originalServerLink);
}
