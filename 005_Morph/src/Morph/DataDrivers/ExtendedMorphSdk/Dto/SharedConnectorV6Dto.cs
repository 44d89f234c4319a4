/*
 * Listed connector entry with the same members as SharedConnectorDto plus editorPolicy. It is the
 * element type of SharedConnectorsGetListV6ResponseDto.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorV6Dto
{
    public SharedConnectorV6Dto()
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

    /// <summary>
    /// Nullable, so an entry may arrive with no editor policy.
    /// </summary>
    [DataMember(Name = "editorPolicy")]
    public ConnectorEditorPolicyDto? EditorPolicy { get; set; }
}
