/*
 * Assembles the full DTO for a custom API endpoint: its id, public URL, metrics, configuration,
 * the endpoints sharing its project, and its current status. A custom route is passed to the
 * configuration builder only when the endpoint's route parse result is Ok; otherwise None is
 * passed. Metrics come from the calculated dictionary keyed by endpoint id. Status is translated
 * from the endpoint state, and error states are expanded lazily into one or more error items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;

// ReSharper disable InconsistentNaming

namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;

public static class InternalCustomApiEndpointDtoBuilder
{
    public static ApiServerEndpointDto ToDto(FSLogic.Models.CustomApiServer.ApiServerEndpoint model,
        FSLogic.Models.CustomApiServer.ApiEndpointPublicUrl apiEndpointPublicUrl,
        EndpointsCalculatedMetricsDictionary<ApiEndpointId> metricsDictionary)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        if (apiEndpointPublicUrl == null)
        {
            throw new ArgumentNullException(nameof(apiEndpointPublicUrl));
        }

        if (metricsDictionary == null)
        {
            throw new ArgumentNullException(nameof(metricsDictionary));
        }

        // A failed route parse is not treated as an error here; the configuration is simply built
        // with no route.
        var optionCustomRoute =
            model.CustomRouteParseResult is FSLogic.Models.CustomApiServer.CustomRouteParseResult.Ok customRouteOk
                ? customRouteOk.route
                : Microsoft.FSharp.Core.FSharpOption<FSLogic.Models.CustomApiServer.CustomRoute>.None;

        var returnItem = new ApiServerEndpointDto
        {
            EndpointId = model.EndpointId.AsString(),
            PublicUrl = ApiEndpointPublicUrlDtoBuilder.ToDto(apiEndpointPublicUrl),
            Metrics = BuildMetricsDto(model.EndpointId, metricsDictionary),
            Configuration = ApiServerEndpointConfigurationDtoBuilder.ToDto(model.Configuration,
                optionCustomRoute),
            ProjectSharing = model.CrossLinks.SameProjectEndpoints
                .Select(x => new ApiEndpointRefDto(x.EndpointId.AsString(), x.EndpointName))
                .ToArray(),
            Status = new ApiEndpointStatusDto(BuildEndpointStatusDataDto(model.EndpointState))
        };

        return returnItem;
    }

    /// <summary>
    /// Copies the metrics when the option holds a value. An absent option yields a
    /// default-constructed DTO, the same shape BuildMetricsDto returns for an endpoint with no
    /// entry.
    /// </summary>
    public static EndpointMetricsDto ToDto(Microsoft.FSharp.Core.FSharpOption<FSLogic.Models.CustomApiServer.CustomEndpointMetrics> metrics)
    {
        if (metrics.IsSome())
        {
            return new EndpointMetricsDto
            {
                LastFailure = metrics.Value.LastFailure.AsNullable(),
                LastRequest = metrics.Value.LastRequest.AsNullable(),
                Last24H = metrics.Value.Last24H
            };
        }

        return new EndpointMetricsDto();
    }

    private static EndpointMetricsDto BuildMetricsDto(ApiEndpointId modelEndpointId,
        EndpointsCalculatedMetricsDictionary<ApiEndpointId> metricsDictionary)
    {
        // An endpoint missing from the dictionary still gets an empty metrics object rather than
        // null.
        if (metricsDictionary.TryGetItem(modelEndpointId, out var item))
        {
            return ToDto(item);
        }

        return new EndpointMetricsDto();
    }

    private static ApiEndpointStatusDataDto BuildEndpointStatusDataDto(
        FSLogic.Models.CustomApiServer.CustomApiEndpointState modelEndpointState)
    {
        if (modelEndpointState == null)
        {
            throw new ArgumentNullException(nameof(modelEndpointState));
        }

        // The Configured and Disabled flags are checked before the Error type pattern. Any other
        // state falls out of the switch to NotSupportedException.
        switch (modelEndpointState)
        {
            case var _ when modelEndpointState.IsConfigured:
                return new ApiEndpointStatusDataDto.Configured();
            case var _ when modelEndpointState.IsDisabled:
                return new ApiEndpointStatusDataDto.Disabled();
            case FSLogic.Models.CustomApiServer.CustomApiEndpointState.Error customApiEndpointStateError:
                // BuildErrorDto is an iterator, so nothing in it runs until ToArray enumerates it
                // here. That includes its NotSupportedException.
                return new ApiEndpointStatusDataDto.Error(BuildErrorDto(customApiEndpointStateError.Error).ToArray());
        }

        throw new NotSupportedException();
    }

    private static IEnumerable<ApiEndpointStatusErrorItemDto> BuildErrorDto(
        FSLogic.Models.CustomApiServer.CustomApiEndpointStateError errorModel)
    {
        switch (errorModel)
        {
            case (FSLogic.Models.CustomApiServer.CustomApiEndpointStateError.ConflictingURLPath conflictingUrlPath):
                yield return new ApiEndpointStatusErrorItemDto(conflictingUrlPath.message,
                    new EndpointStatusErrorTypeDataDto.ConflictingURLPath(conflictingUrlPath.endpointDefinitions
                        .Select(x => new ApiEndpointRefDto(x.EndpointId.AsString(), x.EndpointName)).ToArray()));
                // Each case ends the iterator with yield break. Otherwise control would leave the
                // switch and reach the NotSupportedException below.
                yield break;
            case (FSLogic.Models.CustomApiServer.CustomApiEndpointStateError.GenericError genericError):
                yield return new ApiEndpointStatusErrorItemDto(genericError.message,
                    new EndpointStatusErrorTypeDataDto.Generic());
                yield break;
            case (FSLogic.Models.CustomApiServer.CustomApiEndpointStateError.CompilationError compilationError):
                // Yields one item per compilation error, so a list of three errors gives three
                // items.
                foreach (var endpointCompilationError in compilationError.error)
                {
                    var errorException = endpointCompilationError.GetException();
                    // When the inner exception is a method-handler compilation exception, the item
                    // is typed with that exception's HTTP method. In both branches the message
                    // comes from the outer exception.
                    if (errorException.InnerException is BusinessLogic.Services.CustomApiServer
                        .ApiServerHttpMethodHandlerCompilationException innerCompilationException)
                    {
                        yield return new ApiEndpointStatusErrorItemDto(errorException.Message,
                            new EndpointStatusErrorTypeDataDto.MethodCompilationError(innerCompilationException
                                .HttpMethod));
                    }
                    else
                    {
                        yield return new ApiEndpointStatusErrorItemDto(errorException.Message,
                            new EndpointStatusErrorTypeDataDto.Generic());
                    }
                }

                // An empty error list yields no items, leaving an Error status with an empty
                // array.
                yield break;
        }

        throw new NotSupportedException("APIEndpoint BuildErrorDto");
    }
}
