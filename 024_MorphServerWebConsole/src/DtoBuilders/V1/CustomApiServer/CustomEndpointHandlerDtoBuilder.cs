/*
 * Converts an endpoint handler configuration to its DTO and back. ToDto maps each HTTP method
 * binding through EndpointMethodDtoBuilder and passes the same optional custom route to every one
 * of them. ToModel maps the DTO's methods back and turns the project path into an option.
 */
using System;
using System.Linq;
using Morph.FSContracts;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class CustomEndpointHandlerDtoBuilder
{
    public static CustomEndpointHandlerDto ToDto(ApiEndpointHandlerConfiguration model,
        Microsoft.FSharp.Core.FSharpOption<CustomRoute> customRoute)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new CustomEndpointHandlerDto()
        {
            Methods = model.Methods
                .Select(x => EndpointMethodDtoBuilder.ToDto(x, customRoute))
                .ToArray(),
            ProjectPath = model.ProjectPath.AsNullableString(),
        };
    }

    public static ApiEndpointHandlerConfiguration ToModel(CustomEndpointHandlerDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // A null Methods list becomes an empty array. A blank or whitespace-only project path
        // becomes no value rather than an empty path.
        return new ApiEndpointHandlerConfiguration(dto.Methods?.Select(EndpointMethodDtoBuilder.ToModel).ToArray() ??
                                                   Array.Empty<HttpActionMethodBindingConfiguration>(),
            dto.ProjectPath.SomeIfNotNullOrWhiteSpace());
    }
}
