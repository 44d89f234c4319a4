/*
 * Request body for creating an endpoint. Enabled is nullable here, unlike in the configuration
 * contract, so it can be left unset.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiServerEndpointCreateRequestDto
    {
        [DataMember(Name = "enabled")]
        public bool? Enabled { get; set; }

        [DataMember(Name = "endpointName")]
        public string EndpointName { get; set; }

        [DataMember(Name = "urlPath")]
        public string UrlPath { get; set; }

        [DataMember(Name = "handler")]
        public CustomEndpointHandlerDto Handler { get; set; }
    }
}
