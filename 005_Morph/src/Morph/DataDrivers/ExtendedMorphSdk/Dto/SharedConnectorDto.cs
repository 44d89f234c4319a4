/*
 * One connector entry in SharedConnectorsGetListResponseDto, holding its Id, the connector
 * payload, and nullable userName and lastUpdated strings.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorDto
{
    public SharedConnectorDto()
    {
    }

    [DataMember(Name = "id")]
    public Guid Id { get; set; }

    [DataMember(Name = "connectorData")]
    public SharedConnectorDataDto ConnectorData { get; set; } = new();

    [DataMember(Name = "userName")]
    public string? UserName { get; set; }

    [DataMember(Name = "lastUpdated")]
    public string? LastUpdated { get; set; }
}
