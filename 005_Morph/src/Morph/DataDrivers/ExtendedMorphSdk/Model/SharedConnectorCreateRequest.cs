/*
 * Create request carrying an id, a user name, a write-password hash and serialized connector data,
 * where only the hash defaults to null.
 */
using System;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorCreateRequest
{
    public string WritePasswordHash { get; set; }

    public SerializedConnectorData ConnectorData { get; set; } = new SerializedConnectorData();
    public string UserName { get; set; } = string.Empty;
    public Guid Id { get; set; }
}
