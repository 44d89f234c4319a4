/*
 * Turns the custom API endpoints of one module into DTOs that also carry a public URL and request
 * metrics. Two injected services supply these. The URL builder works from each endpoint together
 * with the module's environment settings. The metrics service is queried by the module's space
 * name. Both overloads leave the DTO shape itself to InternalCustomApiEndpointDtoBuilder.ToDto.
 */
using System;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public class CustomApiEndpointDtoBuilder : ICustomApiEndpointDtoBuilder
    {
        private readonly IApiServerEndpointPublicUrlBuilder _serverEndpointPublicUrlBuilder;
        private readonly IApiServerRequestsMetricsService _apiServerRequestsMetricsService;

        public CustomApiEndpointDtoBuilder(IApiServerEndpointPublicUrlBuilder serverEndpointPublicUrlBuilder,
            IApiServerRequestsMetricsService apiServerRequestsMetricsService)
        {
            _serverEndpointPublicUrlBuilder = serverEndpointPublicUrlBuilder;
            _apiServerRequestsMetricsService = apiServerRequestsMetricsService;
        }

        /// <summary>
        /// Gets the metrics lookup for the whole space, even though only one endpoint is converted.
        /// It then passes the endpoint, its URL and that lookup to the internal builder.
        /// </summary>
        public ApiServerEndpointDto ToDto(ApiServerModule apiServerModule, ApiServerEndpoint endpoint)
        {
            if (apiServerModule == null)
            {
                throw new ArgumentNullException(nameof(apiServerModule));
            }

            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            var publicUrl = _serverEndpointPublicUrlBuilder.Build(endpoint, apiServerModule.Environment.Settings);

            var requestsMetricsDictionary = _apiServerRequestsMetricsService.GetFor(apiServerModule.SpaceName);

            return InternalCustomApiEndpointDtoBuilder.ToDto(endpoint, publicUrl, requestsMetricsDictionary);
        }

        public ApiServerEndpointsListDto ToDto(ApiServerModule apiServerModule,
            IEnumerable<ApiServerEndpoint> endpoints)
        {
            if (apiServerModule == null)
            {
                throw new ArgumentNullException(nameof(apiServerModule));
            }

            if (endpoints == null)
            {
                throw new ArgumentNullException(nameof(endpoints));
            }

            // Metrics are fetched once per call and shared by every endpoint in the list. The
            // public URL is built separately for each endpoint.
            var requestsMetricsDictionary = _apiServerRequestsMetricsService.GetFor(apiServerModule.SpaceName);

            // ToArray runs the projection right away, so both services are called before the
            // method returns. An empty sequence gives an empty Values array.
            return new ApiServerEndpointsListDto
            {
                Values = endpoints
                    .Select(x => InternalCustomApiEndpointDtoBuilder.ToDto(
                        x,
                        _serverEndpointPublicUrlBuilder.Build(x, apiServerModule.Environment.Settings),
                        requestsMetricsDictionary
                        )).ToArray()
            };
        }
    }
}
