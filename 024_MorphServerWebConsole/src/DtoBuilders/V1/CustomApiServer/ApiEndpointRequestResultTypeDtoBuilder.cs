/*
 * Maps a request's result between the transaction model and its DTO in both directions.
 */
using Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiEndpointRequestResultTypeDtoBuilder
{
  /// <summary>
  /// Only Success maps to Success, and every other DTO value becomes Error.
  /// </summary>
  public static ApiTransactionResultType ToModel(
    ApiEndpointRequestResultTypeDto dto)
  {
    return dto != ApiEndpointRequestResultTypeDto.Success ? ApiTransactionResultType.Error : ApiTransactionResultType.Success;
  }

  /// <summary>
  /// Only Success maps to Success, and any other model value becomes Error, mirroring ToModel.
  /// </summary>
  public static ApiEndpointRequestResultTypeDto ToDto(
    ApiTransactionResultType model)
  {
    return model != ApiTransactionResultType.Success ? ApiEndpointRequestResultTypeDto.Error : ApiEndpointRequestResultTypeDto.Success;
  }
}
