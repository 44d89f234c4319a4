/*
 * Status message paired with a timestamp that is kept as a String rather than parsed into a
 * DateTime.
 */
using System.Runtime.Serialization;
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class StatusCollectionItemDto
{
    public StatusCollectionItemDto()
    {
    }

    [DataMember(Name = "message")]
    public string Message { get; set; }

    [DataMember(Name = "timestamp")]
    public String Timestamp { get; set; }
}
