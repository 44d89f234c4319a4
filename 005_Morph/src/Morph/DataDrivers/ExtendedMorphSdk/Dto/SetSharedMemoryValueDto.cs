using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// Sets a key of the space's shared memory; the overwrite behavior is "overwrite", "ignore" or "fail".
/// </summary>
[DataContract]
public class SetSharedMemoryValueDto
{
    [DataMember(Name = "key")]
    public string Key { get; set; }

    [DataMember(Name = "value")]
    public SharedMemoryValueDto Value { get; set; }

    [DataMember(Name = "overwriteBehavior")]
    public string OverwriteBehavior { get; set; }
}
