/*
 * Sampled requests for one endpoint, identified by EndpointId. When the constructor runs, Requests
 * starts as an empty array.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiEndpointRequestSamplesListDto
    {
        public ApiEndpointRequestSamplesListDto()
        {
            Requests = new ApiEndpointRequestSampleDto[0];
        }

        [DataMember(Name = "endpointId")]
        public string EndpointId { get; set; }

        [DataMember(Name = "requests")]
        public ApiEndpointRequestSampleDto[] Requests { get; set; }
    }
}
