using System;
using System.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// DefaultImplementation of <see cref="ISystemScopedConnectorsService"/>. Reads the space's
/// shared connector file via <see cref="ICredentialCapsuleProjectionService"/> (which is itself a
/// decorator over <see cref="ISpaceSharedConnectorsService"/>) and bundles each projected
/// connector together with its <see cref="RuntimeConnectorCredentialStatus"/> into a
/// <see cref="DataConnectorCollection"/> the guarded scheduler sinks consume.
/// <para>
/// The wrap happens centrally so the per-key NoDomain summary cannot be lost between resolution
/// and aggregation: every consumer of the guarded collection — both schedulers, single-run
/// processing, run-now, retry, board glance — automatically inherits the
/// per-unavailable-connector NoDomain log.
/// </para>
/// <para>
/// Caller-with space: connector/catalog validation flows pass a capsule-less scope through
/// <see cref="CredentialResolutionScope.SharedOnly"/>, which is the right shape for cross-space
/// orchestration — the per-id capsule lookup lives on
/// <see cref="IDataConnectorCapsuleLookupService"/> and is invoked explicitly by callers that
/// hold a user.
/// </para>
/// </summary>
public class SystemScopedConnectorsService : ISystemScopedConnectorsService
{
    private readonly ICredentialCapsuleProjectionService _projectionService;

    public SystemScopedConnectorsService(ICredentialCapsuleProjectionService projectionService)
    {
        _projectionService = projectionService ?? throw new ArgumentNullException(nameof(projectionService));
    }

    /// <inheritdoc />
    public DataConnectorCollection GetGuardedConnectorsCollection(IServerSpace serverSpace)
    {
        ArgumentNullException.ThrowIfNull(serverSpace);

        // Always uses SharedOnly because scheduler-style callers have no user. As a result,
        // capsule connectors resolve with their no-user status here.
        var projection = _projectionService.GetProjectedConnectors(serverSpace, CredentialResolutionScope.SharedOnly());

        // Drop rows the projection could not surface as a usable driver-shaped connector — those
        // are either foreign rows (ProjectedConnector is null but the original XML
        // stays for the edit form) or capsule-missing rows (the runtime status carries the
        // diagnostic). The list inside the collection is what schedulers iterate.
        var connectors = projection.Items
            .Where(p => p.ProjectedConnector is not null)
            .Select(p => p.ProjectedConnector!)
            .ToList();

        // Uses the same ProjectedConnector filter as the connector list, so every status key
        // matches a connector in the collection. ToDictionary throws if two rows share a
        // ConnectorId.
        var statuses = projection.Items
            .Where(p => p.ProjectedConnector is not null && p.RuntimeCredentialStatus is not null)
            .Select(p => p.RuntimeCredentialStatus!)
            .ToDictionary(s => s.ConnectorId);

        // The runtime guard is applied to the collection that every consumer receives, so no
        // consumer can skip the per-connector status.
        return new DataConnectorCollection(connectors, runtimeCredentialStatuses: statuses).WithRuntimeGuard();
    }
}
