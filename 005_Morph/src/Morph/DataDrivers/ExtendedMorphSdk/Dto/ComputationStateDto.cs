/*
 * Pairs a state name in type with a payload in data, and the payload can be null for states that
 * carry nothing.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public sealed class ComputationStateDto
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        [DataMember(Name= "data")]
        public ComputationStateDataUnionDto Data { get; set; }
    }
}
