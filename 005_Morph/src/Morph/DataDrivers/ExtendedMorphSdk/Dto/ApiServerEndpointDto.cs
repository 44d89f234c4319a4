/*
 * A server endpoint as listed: its ID, public URL, current status and configuration, each member
 * except the ID being a nested contract.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiServerEndpointDto
    {
        [DataMember(Name = "endpointId")]
        public string EndpointId { get; set; }

        [DataMember(Name = "publicUrl")]
        public ApiEndpointPublicUrlDto PublicUrl { get; set; }

        [DataMember(Name = "status")]
        public ApiEndpointStatusDto Status { get; set; }

        [DataMember(Name = "configuration")]
        public ApiServerEndpointConfigurationDto Configuration { get; set; }
    }
}
