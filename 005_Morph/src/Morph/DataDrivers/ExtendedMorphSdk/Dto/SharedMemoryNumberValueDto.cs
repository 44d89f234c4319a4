/*
 * Number value held as a nullable decimal, so a missing number stays distinct from zero. It is
 * tagged with a typeCode string.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SharedMemoryNumberValueDto
{
    public SharedMemoryNumberValueDto()
    {
    }

    [DataMember(Name = "value")]
    public decimal? Value { get; set; }

    [DataMember(Name = "typeCode")]
    public string TypeCode { get; set; }
}
