/*
 * Adds startTimestamp, serialized under that name, to the members inherited from
 * ComputationItemDto.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

public class SignalRComputationItemDto : ComputationItemDto
{
    public SignalRComputationItemDto()
    {
    }

    [DataMember(Name = "startTimestamp")]
    public DateTime StartTimestamp { get; set; }
}
