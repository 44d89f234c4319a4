/*
 * Error details for an endpoint status; both members are marked optional in the data contract.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiEndpointStatusDataDto
    {
        [DataMember(Name = "errorText", IsRequired = false)]
        public string ErrorText { get; set; }

        [DataMember(Name = "errorType", IsRequired = false)]
        public string ErrorType { get; set; }
    }
}
