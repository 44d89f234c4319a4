/*
 * Request body that names a file by path, with an optional etag.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogInputDatasetFromSpaceFileRequestDto
{
    [DataMember(Name = "path")]
    public string Path { get; set; }

    /// <summary>
    /// Left out of the serialized output when null, so an etag is sent only if one is set.
    /// </summary>
    [DataMember(Name = "etag", EmitDefaultValue = false)]
    public string Etag { get; set; }
}
