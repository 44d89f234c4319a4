using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// One named parameter with all of its values, which lets a single name carry several values.
/// </summary>
[DataContract]
public sealed class CatalogEvaluateItemParameterDto
{
    /// <summary>
    /// Parameter Name
    /// </summary>
    [DataMember(Name = "name")]
    public string Name { get; set; }

    /// <summary>
    /// Parameter Values
    /// </summary>
    [DataMember(Name = "values")]
    public string[] Values { get; set; }
}
