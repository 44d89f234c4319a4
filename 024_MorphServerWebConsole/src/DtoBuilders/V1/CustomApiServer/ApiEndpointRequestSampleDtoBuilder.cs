/*
 * Turns one recorded API server transaction into a request sample DTO and fills only the sections
 * chosen by the segments flags. The id, result and request start time are always set. Details,
 * request body, headers, query parameters, bound module parameters and run-session input are each
 * added only when their flag is set. The body is cut to the environment's
 * MaxRequestBodySampleChars unless only the no-limit flag is chosen, and the limit flag wins when
 * both are set. ApiEndpointRequestResultTypeDtoBuilder maps the result, and
 * ModuleParameterBindingDtoBuilder maps each binding source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiEndpointRequestSampleDtoBuilder
{
  public static ApiEndpointRequestSampleDto ToDto(
    ApiServerTransaction apiServerTransaction,
    ApiServerEnvironmentSettings environmentSettings,
    ApiEndpointRequestSampleSegmentDto segments)
  {
    // Flattens one query key with several values into one DTO per value, so a=1&a=2 yields two
    // entries that are both named a.
    static IEnumerable<UrlQueryParameterDto> EnumerateQueryParameters(
      KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> arg)
    {
      foreach (string str in arg.Value)
        yield return new UrlQueryParameterDto()
        {
          Name = arg.Key,
          Value = str
        };
    }

    // Flattens headers the same way: each value of a multi-valued header becomes its own
    // name/value entry.
    static IEnumerable<HeaderDto> EnumerateHeaders(
      KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> arg)
    {
      foreach (string str in arg.Value)
        yield return new HeaderDto()
        {
          Name = arg.Key,
          Value = str
        };
    }
    // Both inputs are required even when no chosen segment reads the settings.
    if (apiServerTransaction == null)
      throw new ArgumentNullException(nameof (apiServerTransaction));
    if (environmentSettings == null)
      throw new ArgumentNullException(nameof (environmentSettings));
    var requestSampleDto = new ApiEndpointRequestSampleDto()
    {
      RequestId = apiServerTransaction.ApiTransactionId.AsString(),
      Result = ApiEndpointRequestResultTypeDtoBuilder.ToDto(apiServerTransaction.Result),
      RequestDateUtc = apiServerTransaction.ApiTransactionRequest.requestStartTimeUtc
    };
    // Because the flags are tested with HasFlag, selections can be combined, e.g. Details |
    // HeadersList fills just those two sections.
    if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.Details))
      requestSampleDto.Details = new ApiEndpointRequestSampleDetailsDto()
      {
        Url = apiServerTransaction.ApiTransactionRequest.displayUrl.Url,
        HttpMethod = apiServerTransaction.ApiTransactionRequest.httpMethod,
        UrlSegment = apiServerTransaction.ApiTransactionRequest.urlSegment
      };
    if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.RequestBodyWithLimit))
    {
      // The body is read with string.Empty as its fallback default.
      var str = apiServerTransaction.ApiTransactionRequestData.RequestBody.DefaultValue<string>(string.Empty);
      // Truncation counts characters. With a limit of 1000, a 1500-char body keeps its first 1000
      // chars and is marked truncated, while a body of exactly 1000 chars is kept whole.
      if (str.Length > environmentSettings.MaxRequestBodySampleChars)
      {
        requestSampleDto.RequestBody = str.Substring(0, environmentSettings.MaxRequestBodySampleChars);
        requestSampleDto.RequestBodyWasTruncated = new bool?(true);
      }
      else
      {
        requestSampleDto.RequestBody = str;
        requestSampleDto.RequestBodyWasTruncated = new bool?(false);
      }
    }
    else if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.RequestBodyNoLimit))
    {
      // Reached only when the limit flag is absent, so the whole body is returned and is never
      // marked truncated.
      requestSampleDto.RequestBodyWasTruncated = new bool?(false);
      requestSampleDto.RequestBody = apiServerTransaction.ApiTransactionRequestData.RequestBody.DefaultValue<string>(string.Empty);
    }
    // EnumerateHeaders flattens every header value, and the result is materialized into an array.
    if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.HeadersList))
      requestSampleDto.RequestHeaders = apiServerTransaction.ApiTransactionRequestData.Headers.SelectMany<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>, HeaderDto>(new Func<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>, IEnumerable<HeaderDto>>(EnumerateHeaders)).ToArray<HeaderDto>();
    if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.QueryParametersList))
      requestSampleDto.UrlQueryParameters = apiServerTransaction.ApiTransactionRequestData.QueryParameters.SelectMany<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>, UrlQueryParameterDto>(new Func<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>, IEnumerable<UrlQueryParameterDto>>(EnumerateQueryParameters)).ToArray<UrlQueryParameterDto>();
    if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.AssignedParametersList))
    {
      // When there are no bound parameters, the requested section is an empty array rather than
      // being left unset.
      if (apiServerTransaction.BoundParametersCollection.IsNone<ApiHandlerBoundParametersCollection>())
      {
        requestSampleDto.AssignedParameters = new AssignedModuleParameterDto[0];
      }
      else
      {
        var parametersCollection = apiServerTransaction.BoundParametersCollection.Value;
        requestSampleDto.AssignedParameters = parametersCollection.Items.Select<ApiHandlerBoundParameter, AssignedModuleParameterDto>(item =>
        {
          var parameterValue = item.ParameterValue;
          // A parameter bound from the request body takes its value from the body itself instead
          // of from the stored parameter value.
          if (item.BindingSource.IsRequestBody)
          {
            var str = apiServerTransaction.ApiTransactionRequestData.RequestBody.DefaultValue<string>(string.Empty);
            // Unless RequestBodyNoLimit is set, a non-empty body is shown as the placeholder
            // "[Request Body]" and an empty body stays empty. With that flag the full body text is
            // used.
            parameterValue = !segments.HasFlag(ApiEndpointRequestSampleSegmentDto.RequestBodyNoLimit) ? (str.Length > 0 ? "[Request Body]" : str) : str;
          }
          return new AssignedModuleParameterDto()
          {
            Name = item.ParameterName,
            Value = parameterValue,
            BindingSource = ModuleParameterBindingDtoBuilder.ToDto(item.BindingSource)
          };
        }).ToArray<AssignedModuleParameterDto>();
      }
    }
    // Run-session input is copied record by record, with each record's items as name/value pairs.
    // When the transaction holds no such set, an empty set DTO is used.
    if (segments.HasFlag(ApiEndpointRequestSampleSegmentDto.RunSessionInputDataRecords))
      requestSampleDto.RunSessionInputData = apiServerTransaction.RunSessionInputDataRecordsSet.Match<Morph.FSContracts.RunSessionInputDataRecordsSet, RunSessionInputDataRecordsSetDto>(some => new RunSessionInputDataRecordsSetDto()
      {
        Records = some.Records.Select<Morph.FSContracts.RunSessionInputDataRecord, RunSessionInputDataRecordDto>(x => new RunSessionInputDataRecordDto()
        {
          Key = x.Key,
          Items = x.Items.Select<Morph.FSContracts.RunSessionInputValueItem, RunSessionInputValueItemDto>(w => new RunSessionInputValueItemDto()
          {
            Name = w.Name,
            Value = w.Value.AsNullableString()
          }).ToArray<RunSessionInputValueItemDto>()
        }).ToArray<RunSessionInputDataRecordDto>()
      }, () => new RunSessionInputDataRecordsSetDto());
    return requestSampleDto;
  }
}
