/*
 * Write form of a mutable state entry: the same key, XML value and last-updated fields as
 * MutableStateDto, plus update strategy and overwrite behavior as free strings whose allowed
 * values are not defined here.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public sealed class SetMutableStateDto
    {
        [DataMember(Name = "key")]
        public MutableStateKeyDto Key { get; set; }

        [DataMember(Name = "xmlValue")]
        public string XmlValue { get; set; }

        [DataMember(Name = "lastUpdated")]
        public string LastUpdated { get; set; }

        [DataMember(Name = "updateStrategy")]
        public string UpdateStrategy { get; set; }

        [DataMember(Name = "overwriteBehavior")]
        public string OverwriteBehavior { get; set; }
    }
}
