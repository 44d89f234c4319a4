/*
 * Plain string key and value pair. Neither member has an initializer, so both start null.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
internal sealed class StringKeyValueItemDto
{
    public StringKeyValueItemDto()
    {
    }

    [DataMember(Name = "key")]
    public string Key { get; set; }

    [DataMember(Name = "value")]
    public string Value { get; set; }
}
