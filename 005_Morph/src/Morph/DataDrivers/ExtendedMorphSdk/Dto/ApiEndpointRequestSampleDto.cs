/*
 * One recorded request to an API endpoint. Besides identifiers and the result, it holds the
 * request body, query parameters and headers, and the module parameters that were assigned. The
 * run-session input data is also included. RequestDateUtc and Result are kept as unparsed strings,
 * so any conversion to a date or a status is left to the caller.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class ApiEndpointRequestSampleDto
    {
        [DataMember(Name = "requestId")]
        public string RequestId { get; set; }

        [DataMember(Name = "requestDateUtc")]
        public string RequestDateUtc { get; set; }

        [DataMember(Name = "result")]
        public string Result { get; set; }

        [DataMember(Name = "details")]
        public ApiEndpointRequestSampleDetailsDto Details { get; set; }

        [DataMember(Name = "requestBody")]
        public string RequestBody { get; set; }

        [DataMember(Name = "urlQueryParameters")]
        public UrlQueryParameterDto[] UrlQueryParameters { get; set; }

        [DataMember(Name = "requestHeaders")]
        public HeaderDto[] RequestHeaders { get; set; }

        [DataMember(Name = "assignedParameters")]
        public AssignedModuleParameterDto[] AssignedParameters { get; set; }

        [DataMember(Name = "runSessionInputData")]
        public RunSessionInputDataRecordsSetDto RunSessionInputData { get; set; }
    }
}
