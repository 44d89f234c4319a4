/*
 * Delete request that carries a sharedSaveToken in place of the name and lastUpdated pair.
 * WritePasswordHash starts empty rather than null.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class SharedConnectorDeleteRequestV6Dto
{
    public SharedConnectorDeleteRequestV6Dto()
    {
    }

    [DataMember(Name = "sharedSaveToken")]
    public string? SharedSaveToken { get; set; }

    [DataMember(Name = "writePasswordHash")]
    public string WritePasswordHash { get; set; } = string.Empty;
}
