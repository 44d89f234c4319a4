/*
 * Creates ILocation instances from saved XML, or from a location type with or without a data
 * connector, or as a server-link location.
 */
using System.Xml.Linq;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager;

public interface ILocationFactory
{
    /// <summary>
    /// May return null instead of a location.
    /// </summary>
    ILocation? DeserializeLocation(XElement serializedLocation);

    Locations.ILocation? CreateLocation(LocationType locationType);

    Locations.ILocation? CreateLocation(LocationType locationType, CSContracts.DataConnectors.DataConnectorBase connector);

    ServerLinkLocation CreateServerLinkLocation(FileManagerEngine.ServerLinkProvider serverLinkProvider,
        MorphServer.IServerConnectionProvider connectionProvider);
}
