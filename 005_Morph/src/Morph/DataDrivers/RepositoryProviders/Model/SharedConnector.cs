using System;

namespace Morph.DataDrivers.RepositoryProviders.Model;

/// <summary>
/// A connector shared by a user.
/// Wraps a <see cref="SerializedConnectorData"/> with sharing metadata.
/// </summary>
public sealed class SharedConnector
{
    /// <summary>
    /// Stays Guid.Empty until assigned, so every unsaved record has the same id.
    /// </summary>
    private Guid id;
    /// <summary>
    /// Set when the object is built, so a record loaded from storage keeps this value until the
    /// loaded timestamp is assigned over it.
    /// </summary>
    private DateTime lastUpdated = DateTime.UtcNow;
    private string userName = string.Empty;
    /// <summary>
    /// Each shared record gets its own empty data object; assigning the property replaces the
    /// reference instead of copying the data.
    /// </summary>
    private SerializedConnectorData connectorData = new SerializedConnectorData();

    /// <summary>Gets or sets the unique identifier of this shared connector record.</summary>
    public Guid Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    /// <summary>Gets or sets the UTC timestamp of the last time this record was updated.</summary>
    public DateTime LastUpdated
    {
        get
        {
            return lastUpdated;
        }
        set
        {
            lastUpdated = value;
        }
    }

    /// <summary>Gets or sets the name of the user associated with this shared connector.</summary>
    public string UserName
    {
        get
        {
            return userName;
        }
        set
        {
            userName = value;
        }
    }

    /// <summary>Gets or sets the embedded serialized connector data.</summary>
    public SerializedConnectorData ConnectorData
    {
        get
        {
            return connectorData;
        }
        set
        {
            connectorData = value;
        }
    }
}
