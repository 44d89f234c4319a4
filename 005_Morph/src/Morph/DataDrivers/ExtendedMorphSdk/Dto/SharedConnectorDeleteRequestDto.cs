/*
 * Delete request that identifies the connector by name and a lastUpdated string, both nullable,
 * alongside an optional write password hash.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorDeleteRequestDto
{
    public SharedConnectorDeleteRequestDto()
    {
    }

    [DataMember(Name = "name")]
    public string? Name { get; set; }

    [DataMember(Name = "lastUpdated")]
    public string? LastUpdated { get; set; }

    [DataMember(Name = "writePasswordHash")]
    public string? WritePasswordHash { get; set; }
}
