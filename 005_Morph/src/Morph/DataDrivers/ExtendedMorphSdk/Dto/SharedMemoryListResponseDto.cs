/*
 * A page of shared-memory records plus a hasMore flag. A freshly constructed instance holds an
 * empty Items list rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SharedMemoryListResponseDto
{
    public SharedMemoryListResponseDto()
    {
    }

    [DataMember(Name = "items")]
    public List<SharedMemoryListRecordDto> Items { get; set; } = new List<SharedMemoryListRecordDto>();
    
    [DataMember(Name = "hasMore")]
    public bool HasMore { get; set; }
}
