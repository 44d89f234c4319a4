/*
 * Create-request variant that has no userName member. Id and ConnectorData match the other create
 * request, and WritePasswordHash starts empty rather than null.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorCreateRequestV6Dto
{
    public SharedConnectorCreateRequestV6Dto()
    {
    }

    [DataMember(Name = "id")]
    public Guid Id { get; set; }

    [DataMember(Name = "connectorData")]
    public SharedConnectorDataDto ConnectorData { get; set; } = new();

    [DataMember(Name = "writePasswordHash")]
    public string WritePasswordHash { get; set; } = string.Empty;
}
