/*
 * Maps a module's OData endpoints to DTOs: a simple list for many endpoints, and a full DTO for
 * one endpoint that also needs the server space and a cancellation token. It also builds an
 * update-request DTO from an endpoint configuration.
 */
using System.Collections.Generic;
using System.Threading;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public interface IODataEndpointDtoBuilder
{
    ODataEndpointsListDto ToSimpleDto(ApiServerModule module, IEnumerable<ODataServerEndpoint> endpoints);

    ODataEndpointDto ToFullDto(ApiServerModule module, ODataServerEndpoint endpoint, IServerSpace space, CancellationToken cancellationToken);

    ODataEndpointConfigurationUpdateRequestDto AsUpdateRequestDto(ODataEndpointConfiguration configuration);
}
