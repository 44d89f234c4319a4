/*
 * Describes where a state change came from, mapping the short JSON keys st, sd and t to readable
 * property names.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public sealed class EventSourceDto
    {
        [DataMember(Name = "st")]
        public string SourceType { get; set; }
        
        [DataMember(Name = "sd")]
        public string SourceDetail { get; set; }

        [DataMember(Name = "t")]
        public string ItemType { get; set; }
    }
}
