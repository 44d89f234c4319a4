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
}

public enum CredentialResolutionScopeKind
{
    /// <summary>
    /// SharedOnly is zero, the default scope kind.
    /// </summary>
    SharedOnly = 0,
    ForUser = 1,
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
