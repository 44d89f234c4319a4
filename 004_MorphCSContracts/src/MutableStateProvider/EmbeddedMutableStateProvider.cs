using Morph.CSContracts.MutableStates;
namespace Morph.CSContracts.MutableStateProvider;

/// <summary>
/// IRuntimeContext for environments where integration states are not available.
/// Throws exceptions when attempting to access any integration state data, then mutability on said data is not permitted either.
///
/// This is an alternative to a null type.
/// </summary>
public class EmbeddedMutableStateProvider : MutableStateProviderBase
{
    /// <summary>
    /// Initializes a new EmbeddedMutableStateProvider that doesn't support any state operations.
    /// </summary>
    protected EmbeddedMutableStateProvider()
    { }

    /// <summary>
    /// A single shared instance with no state of its own. The constructor is protected, so callers
    /// use NoMutableStateProvider.
    /// </summary>
    private static readonly EmbeddedMutableStateProvider _noMutableStateProvider = new EmbeddedMutableStateProvider();

    /// <summary>
    /// Gets the singleton instance of EmbeddedMutableStateProvider.
    /// </summary>
    public static EmbeddedMutableStateProvider NoMutableStateProvider => _noMutableStateProvider;

    /// <summary>
    /// Initializes the embedded provider - always returns false as embedded providers don't support state.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Always returns false.</returns>
    public override Task<bool> Initialize(CancellationToken token)
    {
        // Reports false instead of throwing, so callers can call Initialize on this provider
        // without catching.
        return Task.FromResult(false);
    }

    /// <summary>
    /// Attempts to get a mutable state of the specified type by connector ID and dynamic ID.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <typeparam name="TMutableState">Type implementing IMutableState interface.</typeparam>
    /// <param name="connectorId">Connector ID where the state exists.</param>
    /// <param name="dynamicId">The dynamic ID of the state (if the connector supports it).</param>
    /// <param name="allowCache">Whether to allow cached information from previous calls.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<TMutableState?> GetState<TMutableState>(Guid connectorId, string? dynamicId, bool allowCache,
        CancellationToken token) where TMutableState : class
    {
        // Every data operation throws a plain Exception with the same message. Callers cannot
        // catch a narrower type to tell this case apart.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Attempts to get a mutable state by type ID.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <param name="connectorId">Connector ID where the state exists.</param>
    /// <param name="typeId">Type ID of the state to retrieve.</param>
    /// <param name="dynamicId">Dynamic ID of the state (if connector supports it).</param>
    /// <param name="allowCache">Whether to allow cached information from previous calls.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<MutableState?> GetState(Guid connectorId, string typeId, string? dynamicId, bool allowCache, CancellationToken token)
    {
        // Throws before typeId is examined, so a null typeId gives this exception, not
        // ArgumentNullException.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Gets multiple states by their dynamic IDs.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <typeparam name="TMutableState">Type implementing IMutableState interface.</typeparam>
    /// <param name="connectorId">Connector ID where the states exist.</param>
    /// <param name="dynamicIds">Array of dynamic IDs to retrieve.</param>
    /// <param name="allowCache">Whether to allow cached information from previous calls.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<List<Tuple<string, TMutableState?>>> GetStates<TMutableState>(Guid connectorId, string[] dynamicIds,
        bool allowCache, CancellationToken token) where TMutableState : class
    {
        // Throws even for an empty dynamicIds array.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Deletes all states (connector-specific).
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <param name="connectorId">Connector ID to filter states.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<long> DeleteStates(Guid connectorId, CancellationToken token)
    {
        // Throws even when there would be nothing to delete for connectorId.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Deletes a single state by its composite key.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <param name="stateKey">Composite key identifying the state to delete.</param>
    /// <param name="softDelete">Whether to soft-delete the entry or hard-delete it.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
    {
        // Throws for soft and hard deletes alike, whatever stateKey holds.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Gets a list of states for a specific connector and type.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <param name="connectorId">Connector ID to filter states.</param>
    /// <param name="typeId">Type ID to filter states.</param>
    /// <param name="dynamicIdPrefix">Dynamic ID prefix to filter states. Empty prefix matches all.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    protected override Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool)> GetStatesListPage(Guid connectorId, string typeId, string dynamicIdPrefix, int startOffset, int maxCount,
        CancellationToken token)
    {
        // startOffset and maxCount are never checked, because the call throws first.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Sets a mutable state for a specific connector ID and dynamic ID.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <param name="state">Mutable state to set.</param>
    /// <param name="connectorId">Connector ID where the state should be stored.</param>
    /// <param name="dynamicId">Dynamic ID override (if connector supports it).</param>
    /// <param name="overwriteBehavior">Behavior when state already exists.</param>
    /// <param name="token">Cancellation token.</param>
    /// <param name="updateStrategy">Strategy for updating existing states in parallel scenarios.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<MutableState?> SetState(MutableState state, Guid connectorId, string? dynamicId, OverwriteBehavior overwriteBehavior,
        CancellationToken token, UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
    {
        // Throws even for a null state, while the detached provider returns null for one.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Gets a snapshot of all states for a specific connector.
    /// Always throws an exception as embedded providers do not support state operations.
    /// </summary>
    /// <param name="connectorId">Connector ID to filter states.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Never returns - always throws exception.</returns>
    /// <exception cref="Exception">Always thrown as embedded providers don't support state operations.</exception>
    public override Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
    {
        // Throws like every other read, so no snapshot of any connector can come from this
        // provider.
        throw new Exception("Cannot access a state on embedded mutable state provider");
    }

    /// <summary>
    /// Gets whether this EmbeddedMutableStateProvider can be merged - always returns false.
    /// </summary>
    public override bool CanBeMerged => false;

    /// <summary>
    /// Gets whether this provider can be detached - always returns true.
    /// </summary>
    public override bool CanBeDetached => true;

    /// <summary>
    /// Gets whether this embedded provider is available for use - always returns false.
    /// </summary>
    public override bool IsAvailable => false;

    /// <summary>
    /// Merges this embedded provider with target provider - not supported for embedded providers.
    /// </summary>
    /// <param name="targetProvider">Target provider (ignored).</param>
    /// <param name="token">Cancellation token (ignored).</param>
    /// <returns>Completed task with null result.</returns>
    public override Task<MutableStateProviderBase> Merge(MutableStateProviderBase? targetProvider, CancellationToken token)
    {
        // Merge is the one operation here that returns instead of throwing. Callers get null, not
        // the target provider, and must handle it.
        return Task.FromResult<MutableStateProviderBase>(null);
    }
}
