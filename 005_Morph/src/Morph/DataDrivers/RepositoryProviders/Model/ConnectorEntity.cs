#nullable enable

using System;

namespace Morph.DataDrivers.RepositoryProviders.Model;

/// <summary>
/// Repository entity for a connector stored in the project repository.
/// Holds the connector's serialized data via <see cref="SerializedConnectorData"/>.
/// </summary>
public sealed class ConnectorEntity : SqliteEntityBase
{
    /// <summary>
    /// Starts non-null so a new entity always carries connector data, but the setter accepts any
    /// value, so callers should not assume it stays non-null.
    /// </summary>
    private SerializedConnectorData connectorData = new SerializedConnectorData();

    /// <summary>Initialises a new connector entity with <see cref="SqliteEntityBase.LastUpdated"/> set to UTC now.</summary>
    public ConnectorEntity()
    {
        // Repeats the base field initializer, which already ran before this body, so the timestamp
        // is taken again at construction time.
        LastUpdated = DateTime.UtcNow;
    }

    /// <summary>Gets or sets the embedded serialized connector data.</summary>
    public SerializedConnectorData ConnectorData
    {
        get { return connectorData; }
        set { connectorData = value; }
    }
}
