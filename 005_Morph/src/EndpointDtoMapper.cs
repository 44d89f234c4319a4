/*
 * Converts API server endpoint and request-sample DTOs into contract models such as Endpoint and
 * EndpointSample. The public methods ToEndpoints, ToEndpoint and ToSamples walk the DTO graph and
 * hand each element to private helpers for handlers, assigned parameters, input records and
 * binding sources. Along the way, null list elements are dropped and missing collections become
 * empty arrays, so the mapped array properties are never null. The class holds no state, so the
 * methods can be called in any order.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.ApiServer;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;
using Morph.FSContracts;

internal static class EndpointDtoMapper
{
    /// <summary>
    /// A null list, or a list whose Values is null, gives an empty array. Null entries are filtered
    /// out before ToEndpoint, which reads endpointDto without a null check.
    /// </summary>
    public static Endpoint[] ToEndpoints(ApiServerEndpointsListDto endpointsList)
    {
        if (endpointsList == null)
        {
            return Array.Empty<Endpoint>();
        }
        var result =
            endpointsList
                .Values?
                .Where(x => x != null)
                .Select(ToEndpoint)
                .ToArray();
        return result ?? Array.Empty<Endpoint>();
    }

    public static Endpoint ToEndpoint(ApiServerEndpointDto endpointDto)
    {
        // Optional nested parts (PublicUrl, Configuration, Handler, Methods) each short-circuit to
        // null through ?., so a DTO with no Configuration yields a null Name and a null Handlers.
        var result = new Endpoint
        {
            Id = endpointDto.EndpointId,
            FullUrl = endpointDto.PublicUrl?.FullUrl,
            Name = endpointDto.Configuration?.EndpointName,
            Handlers = endpointDto.Configuration?.Handler?.Methods?.Where(x => x != null).Select(MapHandler).ToArray()
        };
        // Replaces the null from any missing link in the Configuration.Handler.Methods chain, so
        // callers can enumerate Handlers without a null check.
        if (result.Handlers == null)
        {
            result.Handlers = Array.Empty<EndpointHttpMethodHandlerDescriptor>();
        }
        return result;
    }

    static EndpointHttpMethodHandlerDescriptor MapHandler(EndpointMethodDto x)
    {
        return new EndpointHttpMethodHandlerDescriptor()
        {
            Module = x.ModuleName,
            Method = x.HttpMethod,
        };
    }

    public static EndpointSample[] ToSamples(ApiEndpointRequestSamplesListDto samplesList)
    {
        if (samplesList == null)
        {
            return Array.Empty<EndpointSample>();
        }
        // Null Requests gives an empty array; null requests inside the list are skipped before
        // mapping.
        return samplesList.Requests?.Where(x => x != null).Select(ToEndpointSample).ToArray() ?? Array.Empty<EndpointSample>();
    }

    /// <summary>
    /// IsFailed compares Result ordinally and ignoring case, so "Failed" and "FAILED" give true,
    /// while any other text or null gives false.
    /// </summary>
    static EndpointSample ToEndpointSample(ApiEndpointRequestSampleDto x)
    {
        var result = new EndpointSample
        {
            RequestId = x.RequestId,
            RequestDate = x.RequestDateUtc.AsOptionalUtcToLocal(),
            IsFailed = string.Equals(x.Result, "failed", StringComparison.OrdinalIgnoreCase),
            Method = x.Details?.HttpMethod,
            Body = x.RequestBody,
        };
        // Null parameter entries map to null in ToEndpointAssignedParameter and are then removed
        // by the Where. For example, [p1, null, p2] yields two parameters.
        result.AssignedParameters = x.AssignedParameters?
            .Select(ToEndpointAssignedParameter)
            .Where(x => x != null)
            .ToArray();
        if (result.AssignedParameters == null)
        {
            result.AssignedParameters = Array.Empty<EndpointAssignedParameter>();
        }
        // Null records are handled the same way, and ToRunSessionInputDataRecord also drops null
        // items inside each record.
        result.InputData = 
            x.RunSessionInputData?
                .Records?
                .Select(ToRunSessionInputDataRecord)
                .Where(x => x != null)
                .ToArray();
        if (result.InputData == null)
        {
            result.InputData = Array.Empty<RunSessionInputDataRecord>();
        }
        return result;
    }

    static RunSessionInputDataRecord ToRunSessionInputDataRecord(RunSessionInputDataRecordDto y)
    {
        if (y == null)
        {
            return null;
        }
        return new RunSessionInputDataRecord(
            y.Key,
            y.Items?.Where(z => z != null).Select(ToRunSessionInputValueItem).ToArray() ?? Array.Empty<RunSessionInputValueItem>());   
    }

    static RunSessionInputValueItem ToRunSessionInputValueItem(RunSessionInputValueItemDto y)
    {
        return new RunSessionInputValueItem(y.Name, y.Value.SomeIfNotNull());
    }

    static EndpointAssignedParameter ToEndpointAssignedParameter(AssignedModuleParameterDto x)
    {
        if (x == null)
        {
            return null;
        }
        return new EndpointAssignedParameter()
        {
            ParameterName = x.Name,
            AssignedValue = x.Value,
            SourcePropertyName = x.BindingSource?.PropertyName,
            BindingSource = ToEndpointAssignedParameterBindingSource(x.BindingSource?.BindingSourceType),
        };
    }

    /// <summary>
    /// A null BindingSource, or a null type string, maps to the enum's default value. Any other
    /// unlisted string throws ArgumentOutOfRangeException, which aborts the whole ToSamples call.
    /// </summary>
    static EndpointAssignedParameterBindingSource ToEndpointAssignedParameterBindingSource(string value)
    {
        if (value == null)
        {
            return default;
        }
        // The string switch is case-sensitive, so "uriSegment" does not match and throws. Some
        // wire names differ from the enum names: "UriSegment" maps to UrlPathSegmentParameter, and
        // "RequestParameter" maps to UrlQueryParameter.
        return value switch
        {
            "HttpRequestHeader" => EndpointAssignedParameterBindingSource.RequestHeader,
            "HttpRequestFormField" => EndpointAssignedParameterBindingSource.HttpRequestFormField,
            "HttpRequestCookieValue" => EndpointAssignedParameterBindingSource.HttpRequestCookieValue,
            "RequestBody" => EndpointAssignedParameterBindingSource.RequestBody,
            "UriSegment" => EndpointAssignedParameterBindingSource.UrlPathSegmentParameter,
            "RequestParameter" => EndpointAssignedParameterBindingSource.UrlQueryParameter,
            "KeyInTheRequestParameter" => EndpointAssignedParameterBindingSource.KeyInTheRequestParameter,
            "CacheKey" => EndpointAssignedParameterBindingSource.CacheKey,
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

}
