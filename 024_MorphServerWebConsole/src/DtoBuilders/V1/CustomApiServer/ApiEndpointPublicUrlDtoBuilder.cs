/*
 * Copies an endpoint's public URL model into its DTO field by field: the full URL, its route
 * parameters and the flag that marks the URL as incomplete.
 */
using System;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class ApiEndpointPublicUrlDtoBuilder
{
  public static ApiEndpointPublicUrlDto ToDto(
    ApiEndpointPublicUrl model)
  {
    if (model == null)
      throw new ArgumentNullException(nameof (model));
    return new ApiEndpointPublicUrlDto()
    {
      FullUrl = model.FullUrl,
      RouteParameters = model.RouteParameters,
      UrlNotComplete = model.UrlNotComplete
    };
  }
}
