/*
 * Request body that points at an existing result by id, with an optional base64 filter.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogInputDatasetFromResultRequestDto
{
    [DataMember(Name = "resultId")]
    public string ResultId { get; set; }

    /// <summary>
    /// With EmitDefaultValue false, this key is left out of the output when the value is null.
    /// </summary>
    [DataMember(Name = "filterBase64", EmitDefaultValue = false)]
    public string FilterBase64 { get; set; }
}
