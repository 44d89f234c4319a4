/*
 * Flattens a stored endpoint configuration into two DTO shapes: a plain view and an update
 * request. Both methods copy the same four values. The URL path and endpoint name come from
 * Definition, the handler is converted by CustomEndpointHandlerDtoBuilder, and Enabled is read
 * from the Switch. The optional custom route is handed to the handler builder as given, and only
 * the configuration is null-checked.
 */
using System;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Microsoft.FSharp.Core;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public static class ApiServerEndpointConfigurationDtoBuilder
    {
        public static ApiServerEndpointConfigurationDto ToDto(
            ApiServerEndpointConfiguration apiServerEndpointConfiguration,
            FSharpOption<CustomRoute> customRoute)
        {
            if (apiServerEndpointConfiguration == null)
            {
                throw new ArgumentNullException(nameof(apiServerEndpointConfiguration));
            }

            var dto = new ApiServerEndpointConfigurationDto();
            dto.UrlPath = apiServerEndpointConfiguration.Definition.UrlPath;
            dto.EndpointName = apiServerEndpointConfiguration.Definition.EndpointName;
            dto.Handler = CustomEndpointHandlerDtoBuilder.ToDto(apiServerEndpointConfiguration.Handler, customRoute);
            dto.Enabled = apiServerEndpointConfiguration.Switch.IsEnabled;

            return dto;
        }

        public static ApiServerEndpointConfigurationUpdateRequestDto AsUpdateRequestDto(
            ApiServerEndpointConfiguration apiServerEndpointConfiguration,
            FSharpOption<CustomRoute> customRoute)
        {
            if (apiServerEndpointConfiguration == null)
            {
                throw new ArgumentNullException(nameof(apiServerEndpointConfiguration));
            }

            // Same mapping as ToDto but into the update-request type, so the two outputs match
            // field for field.
            var dto = new ApiServerEndpointConfigurationUpdateRequestDto();

            dto.UrlPath = apiServerEndpointConfiguration.Definition.UrlPath;
            dto.EndpointName = apiServerEndpointConfiguration.Definition.EndpointName;
            dto.Handler = CustomEndpointHandlerDtoBuilder.ToDto(apiServerEndpointConfiguration.Handler, customRoute);
            dto.Enabled = apiServerEndpointConfiguration.Switch.IsEnabled;
            return dto;
        }
    }
}
