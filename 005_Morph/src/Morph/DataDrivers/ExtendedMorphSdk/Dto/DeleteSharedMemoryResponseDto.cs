using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

/// <summary>
/// How many values a shared memory delete removed (0: the key was not there).
/// </summary>
[DataContract]
public class DeleteSharedMemoryResponseDto
{
    [DataMember(Name = "deletedCount")]
    public int DeletedCount { get; set; }
}
