/*
 * Stored settings of a server endpoint: an enabled flag, the endpoint name, the URL path and the
 * handler definition.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiServerEndpointConfigurationDto
    {
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        [DataMember(Name = "endpointName")]
        public string EndpointName { get; set; }

        [DataMember(Name = "urlPath")]
        public string UrlPath { get; set; }

        [DataMember(Name = "handler")]
        public CustomEndpointHandlerDto Handler { get; set; }
    }
}
