/*
 * Delete request naming the connector, its last-update time and a write-password hash.
 */
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorDeleteRequest
{
    public string Name { get; set; }

    public DateTime LastUpdated { get; set; }

    public string WritePasswordHash { get; set; }
}
