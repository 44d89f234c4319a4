/*
 * Create request without a user name: an id, connector data, and a hash that defaults to empty.
 */
using System;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorCreateRequestV6
{
    public Guid Id { get; set; }
    public SerializedConnectorData ConnectorData { get; set; } = new SerializedConnectorData();
    public string WritePasswordHash { get; set; } = string.Empty;
}
