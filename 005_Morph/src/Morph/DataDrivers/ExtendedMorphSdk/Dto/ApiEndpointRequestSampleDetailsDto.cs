/*
 * HTTP method, full URL and URL segment of a sampled endpoint request, all carried as plain
 * strings.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiEndpointRequestSampleDetailsDto
    {
        [DataMember(Name = "httpMethod")]
        public string HttpMethod { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "urlSegment")]
        public string UrlSegment { get; set; }
    }
}
