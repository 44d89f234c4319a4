/*
 * Endpoint status as a type string plus optional error data under "data".
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiEndpointStatusDto
    {
        [DataMember(Name = "type")]
        public string StatusType { get; set; }

        [DataMember(Name = "data")]
        public ApiEndpointStatusDataDto Data { get; set; }
    }
}
