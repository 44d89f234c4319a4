/*
 * One run-session input record: a key and its name/value items, whose array starts empty on a new
 * instance rather than null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class RunSessionInputDataRecordDto
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "items")]
        public RunSessionInputValueItemDto[] Items { get; set; } = new RunSessionInputValueItemDto[0];
    }
}
