/*
 * Converts endpoint-metrics change events into JSON Patch documents, one for each event. Each
 * document is keyed by the endpoint id string and holds a single replace of the Metrics property.
 */
using System;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public static class ODataEndpointPatchDtoBuilder
    {
        /// <summary>
        /// The metrics option is not filtered here; a None value goes to
        /// InternalCustomApiEndpointDtoBuilder.ToDto as it is.
        /// </summary>
        static JsonPatchDocument<ODataEndpointDto> Build(FSharpOption<CustomEndpointMetrics> endpointMetrics)
        {
            var patchDoc = new JsonPatchDocument<ODataEndpointDto>();
            patchDoc.Replace(x => x.Metrics, InternalCustomApiEndpointDtoBuilder.ToDto(endpointMetrics));
            return patchDoc;

        }

        public static DocumentPatch[] ToDto(List<EndpointMetricsChangedEventData> metrics)
        {
            // A null list throws; an empty list gives an empty array.
            ArgumentNullException.ThrowIfNull(metrics, nameof(metrics));

            return
                metrics
                    .Select(
                        x => new DocumentPatch(
                                    x.EndpointId.AsString(),
                                    Build(x.Metrics)
                        )
                    ).ToArray();
        }
    }
}
