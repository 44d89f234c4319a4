using System;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.MutableStateProvider;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// DefaultImplementation of <see cref="IEffectiveMutableStateProviderResolver"/>. Wires the shared
/// connector lookup, the capsule router registry, the repository provider and the codec
/// into a single decision point.
/// </summary>
public sealed class EffectiveMutableStateProviderResolver : IEffectiveMutableStateProviderResolver
{
    private readonly ISpaceSharedConnectorsService _sharedConnectorsService;
    private readonly ICapsuleRouterRegistry _routerRegistry;
    private readonly ICapsuleRepositoryProvider _capsuleRepositoryProvider;
    private readonly ICapsulePayloadCodec _codec;
    private readonly ICredentialCapsuleProjectionService _projectionService;

    public EffectiveMutableStateProviderResolver(
        ISpaceSharedConnectorsService sharedConnectorsService,
        ICapsuleRouterRegistry routerRegistry,
        ICapsuleRepositoryProvider capsuleRepositoryProvider,
        ICapsulePayloadCodec codec,
        ICredentialCapsuleProjectionService projectionService)
    {
        _sharedConnectorsService = sharedConnectorsService;
        _routerRegistry = routerRegistry;
        _capsuleRepositoryProvider = capsuleRepositoryProvider;
        _codec = codec;
        _projectionService = projectionService;
    }

    /// <summary>
    /// Checks run in a fixed order. Unknown and non-capsule connectors resolve to Shared before any
    /// router or user checks run, so shared connectors never fail for lack of a user.
    /// </summary>
    public EffectiveMutableStateProviderResolution Resolve(
        IServerSpace space,
        Guid connectorId,
        CredentialResolutionScope scope,
        EffectiveMutableStateUsage usage)
    {
        ArgumentNullException.ThrowIfNull(space);
        ArgumentNullException.ThrowIfNull(scope);

        var connector = TryFindConnector(space, connectorId);
        // A missing connector, or a collection that failed to load, resolves to Shared and not to
        // an error.
        if (connector is null)
            return EffectiveMutableStateProviderResolution.Shared();

        if (connector.ConnectorCredentialScope != ConnectorCredentialScope.PerUser)
            return EffectiveMutableStateProviderResolution.Shared();

        // A PerUser connector with no registered router is a configuration error, not a reason
        // to fall back to shared.
        if (!_routerRegistry.TryGet(connector.GetType(), out var router) || router is null)
            return EffectiveMutableStateProviderResolution.Unavailable(BuildInvalidConfigurationStatus(connector));

        var requested = router.GetMutableStateMode(connector);
        if (requested == CapsuleMutableStateMode.None)
            return EffectiveMutableStateProviderResolution.NoProvider();

        if (requested == CapsuleMutableStateMode.Repository)
            return EffectiveMutableStateProviderResolution.Shared();

        // The user check comes after the mode checks, so None (no provider) and Repository (shared payload) connectors
        // resolve even when there is no signed-in user.
        if (scope.Kind != CredentialResolutionScopeKind.ForUser || string.IsNullOrEmpty(scope.UserAccountId))
            return EffectiveMutableStateProviderResolution.Unavailable(BuildSharedOnlyStatus(connector));

        // The capsule owner writing their own row skips the availability check, so a missing or
        // unavailable capsule can still be created or repaired.
        if (usage == EffectiveMutableStateUsage.CapsuleOwnerWrite)
            return EffectiveMutableStateProviderResolution.ForCapsule(BuildCapsuleProvider(space, scope));

        var projection = _projectionService.GetProjectedConnector(space, connectorId, scope);
        var status = projection?.RuntimeCredentialStatus;
        // No projection, or no status, is treated as available and yields a capsule provider.
        if (status is null || status.IsAvailable)
            return EffectiveMutableStateProviderResolution.ForCapsule(BuildCapsuleProvider(space, scope));

        return EffectiveMutableStateProviderResolution.Unavailable(status);
    }

    /// <summary>
    /// The null-forgiving operator holds because Resolve returns Unavailable earlier when the scope
    /// has no user id.
    /// </summary>
    private MutableStateProviderBase BuildCapsuleProvider(IServerSpace space, CredentialResolutionScope scope) =>
        new CapsuleBackedMutableStateProvider(
            _capsuleRepositoryProvider.GetRepository(space),
            _codec,
            space.Name,
            scope.UserAccountId!);

    private static RuntimeConnectorCredentialStatus BuildSharedOnlyStatus(Morph.CSContracts.DataConnectors.DataConnectorBase connector) => new()
    {
        ConnectorId = connector.Id,
        ConnectorName = connector.Name,
        Availability = RuntimeConnectorCredentialAvailability.UnavailableInSharedOnlyScope
    };

    private static RuntimeConnectorCredentialStatus BuildInvalidConfigurationStatus(Morph.CSContracts.DataConnectors.DataConnectorBase connector) => new()
    {
        ConnectorId = connector.Id,
        ConnectorName = connector.Name,
        Availability = RuntimeConnectorCredentialAvailability.InvalidPerUserConfiguration
    };

    /// <summary>
    /// Returns the connector with the given id from the space's data connectors service, or
    /// <c>null</c> if not found or if the collection could not be loaded.
    /// </summary>
    private Morph.CSContracts.DataConnectors.DataConnectorBase? TryFindConnector(IServerSpace space, Guid connectorId)
    {
        var collectionResult = _sharedConnectorsService.GetDataConnectorsCollection(space);
        if (!collectionResult.IsOk)
            return null;
        return System.Linq.Enumerable.FirstOrDefault(collectionResult.ResultValue, c => c.Id == connectorId);
    }
}
