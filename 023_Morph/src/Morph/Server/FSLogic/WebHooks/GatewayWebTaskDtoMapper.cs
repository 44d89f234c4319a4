/*
 * Builds GatewayWebTask models from web task DTOs returned by the gateway. ToModelFromWebTaskDto
 * derives the task's full identifier from the web space identifier and the DTO's Id, and starts
 * the task with zeroed metrics. ToModelFromWebTaskResponseDto reuses that result and rebuilds the
 * task with execution counters taken from the response.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.WebTask;

namespace Morph.Server.FSLogic.WebHooks
{
    internal static class GatewayWebTaskDtoMapper
    {
        internal static GatewayWebTask ToModelFromWebTaskDto(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebTaskDto webTaskDto)
        {
            if (webTaskDto is null)
            {
                throw new ArgumentNullException(nameof(webTaskDto));
            }
            var webTaskFqn = new GatewayWebTaskFqn(
                gatewayWebSpaceFqn.tenantId,
                gatewayWebSpaceFqn.externalWebSpaceId,
                webTaskDto.Id
            );
            // A null name or URL becomes an empty string, and the ETag is parsed by
            // SyncTag.FromString. Metrics start as zero counts with null for both last-execution
            // dates, which F# reads as None.
            return new GatewayWebTask(
                webTaskFqn,
                webTaskDto.Name == null ? String.Empty : webTaskDto.Name,
                webTaskDto.PublicUrl == null ? String.Empty : webTaskDto.PublicUrl,
                SyncTag.FromString(webTaskDto.ETag),
                new GatewayWebTaskMetricsValue(0, null, 0, null)
            );
        }

        /// <summary>
        /// A web task the gateway answers with its execution counters: as ToModelFromWebTaskDto, with the executions of
        /// the last 24 hours and 30 days (their totals and last dates) in its metrics.
        /// </summary>
        internal static GatewayWebTask ToModelFromWebTaskResponseDto(GatewayWebSpaceFqn gatewayWebSpaceFqn, WebTaskResponse webTaskResponse)
        {
            // A WebTaskResponse is passed where a WebTaskDto is expected, so the null check,
            // identifier and sync tag mapping are shared; only the metrics are replaced below.
            var webTask = ToModelFromWebTaskDto(gatewayWebSpaceFqn, webTaskResponse);
            // Gives None when the metric itself or its Last date is missing. For example, a null
            // ExecutionsPer24h yields a count of 0 and no last date.
            static Microsoft.FSharp.Core.FSharpOption<DateTime> Last(MetricDto metric) =>
                metric?.Last == null ? Microsoft.FSharp.Core.FSharpOption<DateTime>.None : Microsoft.FSharp.Core.FSharpOption<DateTime>.Some(metric.Last.Value);
            return new GatewayWebTask(webTask.gatewayWebTaskFqn, webTask.name, webTask.publicUrl, webTask.syncTag,
                new GatewayWebTaskMetricsValue(webTaskResponse.ExecutionsPer24h?.Sum ?? 0, Last(webTaskResponse.ExecutionsPer24h),
                    webTaskResponse.ExecutionsPerLast30d?.Sum ?? 0, Last(webTaskResponse.ExecutionsPerLast30d)));
        }
    }
}
