using System.Runtime.CompilerServices;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

/// <summary>
/// Identifies Custom API Endpoints in a server space whose handler project is found to use
/// the scanned connector. A handler project path is set per endpoint via
/// <see cref="ApiServerEndpointConfiguration.Handler" /> as an F# <c>Some</c> / <c>None</c> option;
/// endpoints without a handler project are skipped.
/// </summary>
/// <remarks>
/// The endpoint set is enumerated through <see cref="IApiServerModulesOrchestrator.GetFor"/>.
/// </remarks>
/// <param name="orchestrator">Provides the server's API server module (and with it, its endpoint set) for a server space.</param>
public sealed class ApiEndpointUsageScanner(IApiServerModulesOrchestrator orchestrator)
{
    /// <summary>
    /// Endpoint-level: every Custom API Endpoint in the space whose handler project is reported as a
    /// usage by <see cref="ProjectConnectorScanner.ScanAsync" />; the endpoint's Id and name are
    /// surfaced on the resulting record.
    /// </summary>
    /// <param name="space">Server space to scan.</param>
    /// <param name="projectScanner">Used to check a handler project path for connector usage.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Usage records, one per matching Custom API Endpoint — empty (not an error) when none.</returns>
    public async Task<IReadOnlyList<ApiEndpointUsage>> ScanAsync(
        IServerSpace space,
        ProjectConnectorScanner projectScanner,
        CancellationToken cancellationToken)
    {
        // A space with no API server module yields an empty list rather than an error.
        Microsoft.FSharp.Core.FSharpOption<ApiServerModule> moduleOption = orchestrator.GetFor(space);
        if (moduleOption.IsNone())
        {
            return Array.Empty<ApiEndpointUsage>();
        }

        // Endpoints and its Items may both be null; either case, like an empty array, means no
        // usages.
        ApiServerEndpoint[]? endpoints = moduleOption.Value.Endpoints?.Items;
        if (endpoints is null || endpoints.Length == 0)
        {
            return Array.Empty<ApiEndpointUsage>();
        }

        var result = new List<ApiEndpointUsage>();
        // WithPeriodicYield lets a long endpoint list give up the thread now and then;
        // cancellation is checked as the loop advances and is also passed to each project scan.
        await foreach (ApiServerEndpoint endpoint in endpoints.WithPeriodicYield().WithCancellation(cancellationToken))
        {
            // Handler is an F# option, so a missing project path arrives as None rather than null
            // and must be tested with IsNone before reading Value.
            Microsoft.FSharp.Core.FSharpOption<string> handler = endpoint.Configuration.Handler.ProjectPath;
            if (handler.IsNone())
            {
                continue;
            }

            // Projects are scanned one after another, in endpoint order, so the result keeps that
            // order and each scan finishes before the next starts.
            if (await projectScanner.ScanAsync(space, handler.Value, cancellationToken))
            {
                // One record per endpoint, so two endpoints sharing a handler project both appear.
                result.Add(new(endpoint.EndpointId.AsString(), endpoint.Definition.EndpointName));
            }
        }

        return result;
    }
}
