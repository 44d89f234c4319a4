/*
 * Request body for creating a shared connector. Each property is serialized under the camel-case
 * name in its DataMember, and a new instance already holds an empty ConnectorData.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorCreateRequestDto
{
    public SharedConnectorCreateRequestDto()
    {
    }

    [DataMember(Name = "connectorData")]
    public SharedConnectorDataDto ConnectorData { get; set; } = new();

    [DataMember(Name = "userName")]
    public string UserName { get; set; } = string.Empty;

    [DataMember(Name = "writePasswordHash")]
    public string? WritePasswordHash { get; set; }

    [DataMember(Name = "id")]
    public Guid Id { get; set; }
}
