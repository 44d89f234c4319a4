/*
 * Describes one metadata field of a catalog entity: its name, description, data type and role,
 * whether it is optional, the Guid of its container and its creation time as a string.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class CatalogMetadataEntityDto
{
    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "description")]
    public string Description { get; set; }

    [DataMember(Name = "dataType")]
    public string DataType { get; set; }

    [DataMember(Name = "dataRole")]
    public string DataRole { get; set; }

    [DataMember(Name = "isOptional")]
    public bool IsOptional { get; set; }

    [DataMember(Name = "container")]
    public Guid Container { get; set; }

    [DataMember(Name = "createdUTC")]
    public string CreatedUTC { get; set; }
}
