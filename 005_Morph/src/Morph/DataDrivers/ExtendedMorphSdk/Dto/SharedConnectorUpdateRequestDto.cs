/*
 * Update request that sends the whole connector payload with the user name, a lastUpdated string
 * and an optional write password hash.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorUpdateRequestDto
{
    public SharedConnectorUpdateRequestDto()
    {
    }

    [DataMember(Name = "connectorData")]
    public SharedConnectorDataDto ConnectorData { get; set; } = new();

    [DataMember(Name = "userName")]
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// Passed through as a string, and its format is not checked here.
    /// </summary>
    [DataMember(Name = "lastUpdated")]
    public string? LastUpdated { get; set; }

    [DataMember(Name = "writePasswordHash")]
    public string? WritePasswordHash { get; set; }
}
