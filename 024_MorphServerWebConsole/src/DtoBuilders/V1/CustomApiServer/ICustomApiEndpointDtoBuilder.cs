/*
 * Maps a module's custom API server endpoints to DTOs, either one endpoint to its DTO or a
 * sequence of endpoints to a list DTO.
 */
using System.Collections.Generic;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public interface ICustomApiEndpointDtoBuilder
{
    ApiServerEndpointDto ToDto(ApiServerModule apiServerModule, ApiServerEndpoint endpoint);

    ApiServerEndpointsListDto ToDto(ApiServerModule apiServerModule, IEnumerable<ApiServerEndpoint> endpoints);
}
