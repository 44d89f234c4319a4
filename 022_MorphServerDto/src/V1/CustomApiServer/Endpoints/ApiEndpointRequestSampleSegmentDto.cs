using System;

namespace Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples
{
    /// <summary>
    /// The parts of a request sample a client asks for (the include query of the samples list); the
    /// request body comes either cut at the environment's limit or whole.
    /// </summary>
    [Flags]
    public enum ApiEndpointRequestSampleSegmentDto
    {
        None = 0,
        Details = 1,
        RequestBodyWithLimit = 2,
        RequestBodyNoLimit = 4,
        HeadersList = 8,
        QueryParametersList = 16,
        AssignedParametersList = 32,
        RunSessionInputDataRecords = 64,
    }
}
