using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// <para>Why a particular provider was selected.</para>
/// </summary>
public enum EffectiveMutableStateProviderResolutionKind
{
    /// <summary>Shared connector state provider.</summary>
    Shared = 0,
    /// <summary>Capsule's own connector state provider.</summary>
    Capsule = 1,
    /// <summary>No provider available in this scope.</summary>
    Unavailable = 2,
    /// <summary>Capsule present but its connector type declares no state provider.</summary>
    CapsuleNoProvider = 3,
}

/// <summary>
/// Runtime is zero and the default when no usage is set.
/// </summary>
public enum EffectiveMutableStateUsage
{
    Runtime = 0,
    CapsuleOwnerWrite = 1,
}

public interface IEffectiveMutableStateProviderResolver
{
    /// <summary>
    /// Resolution depends on both scope and usage, so the same connector can resolve differently
    /// for runtime and for owner writes.
    /// </summary>
    EffectiveMutableStateProviderResolution Resolve(IServerSpace space, Guid connectorId, CredentialResolutionScope scope, EffectiveMutableStateUsage usage);
}
