using System;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// <para>Stable category returned by <see cref="ICredentialCapsuleWriteService"/>
/// methods.</para>
/// </summary>
public enum CapsuleSaveOutcome
{
    /// <summary>
    /// Explicit values keep the numbers fixed if members are added or reordered.
    /// </summary>
    Success = 0,
    AuthorizationRequired = 1,
    Conflict = 2,
    NotFound = 3,
    ValidationError = 4,
    // The names the shared and web connectors controllers match: an authorization refusal, and a row changed
    // by someone else (an optimistic concurrency conflict: the client reloads and tries again).
    Forbidden = AuthorizationRequired,
    ResyncRequired = Conflict,
    OptimisticConcurrency = Conflict,
}

public enum CredentialResolutionScopeKind
{
    /// <summary>
    /// SharedOnly is zero, the default scope kind.
    /// </summary>
    SharedOnly = 0,
    ForUser = 1,
    // The names the capsule services give a lookup without a user account (a job, a service identity):
    // it reaches the shared payload only.
    SystemJob = SharedOnly,
    AmbientServiceIdentity = SharedOnly,
}

public interface ICapsuleRouterRegistry
{
    /// <summary>
    /// TryGet pattern: false means no router is registered for this connector type.
    /// </summary>
    bool TryGet(Type connectorType, out IDataConnectorCapsuleRouter router);
}

public interface ICapsuleRepositoryProvider
{
    CapsuleRepository GetRepository(IServerSpace space);
}
