/*
 * Update request with connector data, user name, last-update time and write-password hash, where
 * the strings default to empty.
 */
using System;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorUpdateRequest
{
    public SerializedConnectorData ConnectorData { get; set; } = new SerializedConnectorData();
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// Left unset, it holds DateTime.MinValue.
    /// </summary>
    public DateTime LastUpdated { get; set; }
    public string WritePasswordHash { get; set; } = string.Empty;
}
