/*
 * Builds JSON Patch documents that replace only the Metrics property of an endpoint DTO, one patch
 * for each metrics-change event. A client can then update the metrics without receiving the whole
 * endpoint again.
 */
using System;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.JsonPatch;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Microsoft.FSharp.Core;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public static class CustomApiEndpointPatchDtoBuilder
    {
        public static JsonPatchDocument<ApiServerEndpointDto> Build(FSharpOption<CustomEndpointMetrics> endpointMetrics)
        {
            var patch = new JsonPatchDocument<ApiServerEndpointDto>();
            patch.Replace(x => x.Metrics, InternalCustomApiEndpointDtoBuilder.ToDto(endpointMetrics));
            return patch;
        }

        public static DocumentPatch[] ToDto(List<EndpointMetricsChangedEventData> metrics)
        {
            if (metrics == null)
            {
                throw new ArgumentNullException(nameof(metrics));
            }

            // Each patch is keyed by the endpoint id as a string and keeps the order of the input
            // list.
            return metrics.Select(x => new DocumentPatch(x.EndpointId.AsString(), Build(x.Metrics))).ToArray();
        }
    }
}
