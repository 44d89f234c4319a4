/*
 * Request body for item evaluation that wraps an array of named parameters, each with its own
 * values.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogEvaluateItemRequestDto
{
    [DataMember(Name = "parameters")]
    public CatalogEvaluateItemParameterDto[] Parameters { get; set; }
}
