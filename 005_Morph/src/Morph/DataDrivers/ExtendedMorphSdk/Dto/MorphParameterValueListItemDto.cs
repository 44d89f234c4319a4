/*
 * One list entry: a value and its display label, serialized under the short keys "v" and "l".
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public sealed class MorphParameterValueListItemDto
    {
        [DataMember(Name = "v")]
        public string Value { get; set; }
        [DataMember(Name = "l")]
        public string Label { get; set; }
    }
}
