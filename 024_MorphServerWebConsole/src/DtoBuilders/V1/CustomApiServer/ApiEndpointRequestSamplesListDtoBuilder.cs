using System;
using System.Linq;
using Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiEndpointRequestSamplesListDtoBuilder
{
  /// <summary>
  /// A list for an endpoint with no samples: Requests is left at its default.
  /// </summary>
  public static ApiEndpointRequestSamplesListDto Empty(
    FSLogic.Models.ApiEndpointId apiEndpointId)
  {
    return new ApiEndpointRequestSamplesListDto()
    {
      EndpointId = apiEndpointId.AsString()
    };
  }

  /// <summary>
  /// Settings and segments apply to every sample. Settings is checked per item, so with an empty
  /// array a null settings never throws.
  /// </summary>
  public static ApiEndpointRequestSamplesListDto ToDto(
    FSLogic.Models.ApiEndpointId apiEndpointId,
    ApiServerTransaction[] apiServerTransactions,
    ApiServerEnvironmentSettings settings,
    ApiEndpointRequestSampleSegmentDto segments)
  {
    if (apiServerTransactions == null)
      throw new ArgumentNullException(nameof (apiServerTransactions));
    return new ApiEndpointRequestSamplesListDto()
    {
      EndpointId = apiEndpointId.AsString(),
      Requests = apiServerTransactions.Select<ApiServerTransaction, ApiEndpointRequestSampleDto>(x => ApiEndpointRequestSampleDtoBuilder.ToDto(x, settings, segments)).ToArray<ApiEndpointRequestSampleDto>()
    };
  }

  /// <summary>
  /// The list of an OData endpoint with no samples (the DTO holds the endpoint id as its text).
  /// </summary>
  public static ApiEndpointRequestSamplesListDto Empty(
    FSLogic.Models.ODataEndpointId odataEndpointId)
  {
    return new ApiEndpointRequestSamplesListDto()
    {
      EndpointId = odataEndpointId.AsString()
    };
  }

  /// <summary>
  /// The samples of an OData endpoint; no include asked for means no segments, as an absent include
  /// query gives the custom API endpoints.
  /// </summary>
  public static ApiEndpointRequestSamplesListDto ToDto(
    FSLogic.Models.ODataEndpointId odataEndpointId,
    ApiServerTransaction[] apiServerTransactions,
    ApiServerEnvironmentSettings settings,
    ApiEndpointRequestSampleSegmentDto? segments)
  {
    if (apiServerTransactions == null)
      throw new ArgumentNullException(nameof (apiServerTransactions));
    var include = segments ?? ApiEndpointRequestSampleSegmentDto.None;
    return new ApiEndpointRequestSamplesListDto()
    {
      EndpointId = odataEndpointId.AsString(),
      Requests = apiServerTransactions.Select(x => ApiEndpointRequestSampleDtoBuilder.ToDto(x, settings, include)).ToArray()
    };
  }
}
