/*
 * Request that names several keys at once. KeyNotFoundOption is a plain string whose allowed
 * values are not defined in this class.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SharedMemoryRecallListRequestDto
{
    public SharedMemoryRecallListRequestDto()
    {
    }

    [DataMember(Name = "keys")]
    public string[] Keys { get; set; }

    [DataMember(Name = "keyNotFoundOption")]
    public string KeyNotFoundOption { get; set; }
}
