/*
 * Task parameter given as a name and a value, with the value already serialized to a string.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class TaskSerializedParameterDto
{
    public TaskSerializedParameterDto()
    {
    }

    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "value")]
    public string Value { get; set; }
}
