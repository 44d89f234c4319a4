using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.MutableStateProvider;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Outcome of <see cref="IEffectiveMutableStateProviderResolver.Resolve"/>: which mutable-state
/// provider applies to a connector, or why none is available.
/// </summary>
public sealed class EffectiveMutableStateProviderResolution
{
    /// <summary>
    /// Decides which optional property is meaningful. Provider is set only for Capsule and
    /// UnavailableStatus only for Unavailable; Shared and CapsuleNoProvider carry neither.
    /// </summary>
    public EffectiveMutableStateProviderResolutionKind Kind { get; init; }

    /// <summary>The capsule-backed provider. Set only when <see cref="Kind"/> is Capsule.</summary>
    public MutableStateProviderBase? Provider { get; init; }

    /// <summary>The reason the capsule is unavailable. Set only when <see cref="Kind"/> is Unavailable.</summary>
    public RuntimeConnectorCredentialStatus? UnavailableStatus { get; init; }

    /// <summary>
    /// The connector uses the shared payload, so callers keep their existing shared provider.
    /// </summary>
    public static EffectiveMutableStateProviderResolution Shared() =>
        new() { Kind = EffectiveMutableStateProviderResolutionKind.Shared };

    /// <summary>
    /// The capsule driver declares no mutable-state provider, which is distinct from Shared.
    /// </summary>
    public static EffectiveMutableStateProviderResolution NoProvider() =>
        new() { Kind = EffectiveMutableStateProviderResolutionKind.CapsuleNoProvider };

    public static EffectiveMutableStateProviderResolution ForCapsule(MutableStateProviderBase provider) =>
        new() { Kind = EffectiveMutableStateProviderResolutionKind.Capsule, Provider = provider };

    /// <summary>
    /// Callers should report the status instead of silently falling back to shared credentials.
    /// </summary>
    public static EffectiveMutableStateProviderResolution Unavailable(RuntimeConnectorCredentialStatus status) =>
        new() { Kind = EffectiveMutableStateProviderResolutionKind.Unavailable, UnavailableStatus = status };
}
