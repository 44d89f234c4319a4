/*
 * Update request that replaces the userName and lastUpdated members with two nullable save tokens,
 * sharedSaveToken and capsuleSaveToken.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorUpdateRequestV6Dto
{
    public SharedConnectorUpdateRequestV6Dto()
    {
    }

    [DataMember(Name = "connectorData")]
    public SharedConnectorDataDto ConnectorData { get; set; } = new();

    [DataMember(Name = "sharedSaveToken")]
    public string? SharedSaveToken { get; set; }

    [DataMember(Name = "capsuleSaveToken")]
    public string? CapsuleSaveToken { get; set; }

    /// <summary>
    /// Starts empty instead of null, as in the other request types with a V6 suffix.
    /// </summary>
    [DataMember(Name = "writePasswordHash")]
    public string WritePasswordHash { get; set; } = string.Empty;
}
