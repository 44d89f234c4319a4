/*
 * Bit flags naming parts of an API endpoint request sample; values combine by OR, and None means
 * no part.
 */
using System;
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [Flags]
    public enum ApiEndpointRequestSampleSegment
    {
        None = 0,
        Details = 1,
        RequestBody = 2,
        RequestHeaders = 4,
        UrlQueryParameters = 8,
        AssignedParameters = 16,
        RunSessionInputData = 32,
    }
}
