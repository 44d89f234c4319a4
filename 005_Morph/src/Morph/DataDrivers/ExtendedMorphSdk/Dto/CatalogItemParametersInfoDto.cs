/*
 * Wraps a list of project parameter items; the list has no default and is null on a new instance.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class CatalogItemParametersInfoDto
{
    [DataMember(Name = "parameters")]
    public List<MorphProjectParameterItemDto> Parameters { get; set; }
}
