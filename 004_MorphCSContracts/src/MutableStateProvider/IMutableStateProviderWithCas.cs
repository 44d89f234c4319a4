using Morph.CSContracts.MutableStates;

namespace Morph.CSContracts.MutableStateProvider;

/// <summary>
/// Optional capability for mutable state providers that support
/// optimistic concurrency control via the row_version column.
/// Check capability at runtime: if (provider is IMutableStateProviderWithCas cas).
/// </summary>
public interface IMutableStateProviderWithCas
{
    /// <summary>
    /// Delete a state only if the stored row's row_version exactly matches
    /// expectedRowVersion. Returns the number of rows affected.
    /// </summary>
    Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete,
                           MutableStateRowVersion expectedRowVersion, CancellationToken token);

    /// <summary>
    /// Upsert identified by (connectorId, dynamicId), with CAS enforced.
    /// </summary>
    Task<MutableState> SetState(MutableState state, Guid connectorId, string dynamicId,
                                MutableStateRowVersion expectedRowVersion, CancellationToken token);

    /// <summary>
    /// Upsert identified by a composite key, with CAS enforced.
    /// </summary>
    Task<MutableState> SetState(MutableState state, MutableStateCompositeKey key,
                                MutableStateRowVersion expectedRowVersion, CancellationToken token);
}
