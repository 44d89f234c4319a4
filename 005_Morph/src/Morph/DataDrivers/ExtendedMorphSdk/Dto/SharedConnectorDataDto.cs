/*
 * Connector payload embedded in every create, update and listed connector DTO here.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorDataDto
{
    public SharedConnectorDataDto()
    {
    }

    [DataMember(Name = "name")]
    public string? Name { get; set; }

    [DataMember(Name = "xmlValue")]
    public string? XmlValue { get; set; }

    /// <summary>
    /// Serialized as "class". It starts empty, not null, while Name and XmlValue start null.
    /// </summary>
    [DataMember(Name = "class")]
    public string Class { get; set; } = string.Empty;

    [DataMember(Name = "projectVersion")]
    public int ProjectVersion { get; set; }
}
