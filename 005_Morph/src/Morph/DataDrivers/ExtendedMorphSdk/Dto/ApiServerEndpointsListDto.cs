/*
 * Wrapper for the "values" array of server endpoints; when the constructor runs, the array starts
 * empty.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiServerEndpointsListDto
    {
        public ApiServerEndpointsListDto()
        {
            Values = new ApiServerEndpointDto[0];
        }

        [DataMember(Name = "values")]
        public ApiServerEndpointDto[] Values { get; set; }
    }
}
