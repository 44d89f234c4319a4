/*
 * Public URL of an endpoint: the full URL, a flag for an incomplete URL, and route parameter
 * names. The constructor sets RouteParameters to an empty array.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiEndpointPublicUrlDto
    {
        public ApiEndpointPublicUrlDto()
        {
            RouteParameters = new string[0];
        }

        [DataMember(Name = "fullUrl")]
        public string FullUrl { get; set; }

        [DataMember(Name = "urlNotComplete")]
        public bool UrlNotComplete { get; set; }

        [DataMember(Name = "routeParameters")]
        public string[] RouteParameters { get; set; }
    }
}
