using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// The mutable states that connectors keep per space, read and written through the space's
/// state provider; a space can be frozen while its repository is swapped.
/// </summary>
public interface ISpaceMutableStateService : IFreezableService
{
    LocalMutableStateProvider GetMutableStateProvider(IServerSpace serverSpace);

    LocalSharedMemoryService GetSharedMemoryService(IServerSpace serverSpace);

    /// <summary>
    /// Drops the cached provider of the space, so the next use opens it again.
    /// </summary>
    bool TryRemoveProvider(IServerSpace serverSpace);

    Task<List<Tuple<MutableStateCompositeKey, MutableState>>> ListStates(IServerSpace space, Guid connectorId,
        string keyStaticTypeId, string keyDynmaicId, int limit, int offset, CancellationToken token);

    Task<MutableState> GetState(IServerSpace space, MutableStateCompositeKey stateCompositeKey, CancellationToken token);

    Task<MutableState> SetState(IServerSpace space, InitiatorContext initiatorContext, MutableState state, MutableStateCompositeKey stateCompositeKey,
        DateTime adjustedLastUpdated, UpdateStrategy updateStrategy, CancellationToken token, OverwriteBehavior overwriteBehavior = OverwriteBehavior.OverwriteExisting);

    Task<long> DeleteState(IServerSpace space, MutableStateCompositeKey key, bool softDelete, CancellationToken token);

    Task<long> DeleteAllStates(IServerSpace space, Guid connectorId, CancellationToken token);

    Task<MutableStateSnapshot> GetSnapshot(IServerSpace space, Guid connectorId, CancellationToken token);
}
