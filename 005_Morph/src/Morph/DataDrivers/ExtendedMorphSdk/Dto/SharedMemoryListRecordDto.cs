/*
 * One key-value record with its author and an optional modified time.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SharedMemoryListRecordDto
{
    public SharedMemoryListRecordDto()
    {
    }

    [DataMember(Name = "key")]
    public string Key { get; set; }

    [DataMember(Name = "value")]
    public SharedMemoryValueDto Value { get; set; }

    [DataMember(Name = "author")]
    public string Author { get; set; }

    /// <summary>
    /// Nullable, so a record can come without a modification time.
    /// </summary>
    [DataMember(Name = "modified")]
    public DateTime? Modified { get; set; }
}
