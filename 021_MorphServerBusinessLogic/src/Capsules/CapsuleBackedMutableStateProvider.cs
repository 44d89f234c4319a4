/*
 * Keeps each connector's typed mutable state for one user account inside the per-space capsule
 * database, stored only as encrypted bytes. A write serializes the state to XML, turns it into
 * UTF-8 bytes, encrypts them through the codec under the space name, and stores them under the
 * user account id plus the composite key. A read fetches the raw bytes for the same user and key
 * and goes back through decrypt, XML parse and the serializer. Any failure during decoding is
 * logged and becomes null, so single reads return null, while lists and snapshots leave the row
 * out. The user account id and space name are fixed at construction and scope every repository and
 * codec call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Capsule-backed mutable state provider.
/// Holds only the typed mutable state belonging to one user account,
/// so the connector / proxy contract
/// keeps working while the data lands inside the per-space capsule
/// database rather than next to the connector
/// instance.
/// The provider serializes state objects through
/// <see cref="Morph.CSContracts.MutableStates.MutableStateSerializer"/>,
/// then encrypts the
/// XML body with the per-space AES-GCM key via
/// <see cref="ICapsulePayloadCodec.EncryptBytes(string?,byte[]?)"/>.
/// Reads reverse the process. The composite key
/// (the <see cref="MutableStateCompositeKey"/> tuple) maps onto a
/// dedicated <see cref="CapsuleMapping.CapsuleMutableStateTableName"/>
/// table; the <c>UserAccountId</c> column is set from the constructor.
/// Mutable state lives next to the
/// capsule payload inside the per-space SQLite file.
/// No cleartext XML is written to disk.
/// </summary>
public sealed class CapsuleBackedMutableStateProvider : MutableStateProviderBase
{
    /// <summary>
    /// Passed unchanged, even when null, to every repository call, so all reads, writes, listings
    /// and deletes only see rows of this account.
    /// </summary>
    private string? m_userAccountId;
    private readonly CapsuleRepository _repository;
    private readonly ICapsulePayloadCodec _codec;
    /// <summary>
    /// Given to the codec on every encrypt and decrypt, so rows are read back with the same
    /// per-space key lookup they were written with.
    /// </summary>
    private readonly string _spaceName;
    #region CTOR
    public CapsuleBackedMutableStateProvider(CapsuleRepository repository, ICapsulePayloadCodec codec, string spaceName, string? userAccountId)
    {
        // Not null-checked, unlike the other arguments.
        m_userAccountId = userAccountId;
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _codec = codec ?? throw new ArgumentNullException(nameof(codec));
        _spaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
    }
    #endregion
    #region Public methods / overwritten from the base
    public override Task<bool> Initialize(CancellationToken token)
    {
        // Nothing to set up on a per-instance basis.
        return Task.FromResult(false);
    }
    public override Task<TMutableState?> GetState<TMutableState>(Guid connectorId, string? dynamicId, bool allowCache, CancellationToken token)
        where TMutableState : class
    {
        // The type id comes from TMutableState and becomes the StaticTypeId part of the key; if
        // the stored row decodes to some other type, the `as` cast yields null.
        string staticTypeId = MutableStateSerializer.GetStateTypeId<TMutableState>();
        MutableState? loaded = LoadState(new MutableStateCompositeKey(connectorId, staticTypeId, dynamicId));
        return Task.FromResult(loaded as TMutableState);
    }
    public override Task<MutableState?> GetState(Guid connectorId, string typeId, string? dynamicId, bool allowCache, CancellationToken token)
    {
        return Task.FromResult(LoadState(new MutableStateCompositeKey(connectorId, typeId, dynamicId)));
    }
    /// <summary>
    /// Returns one entry per requested id, in input order and including duplicates, with null where
    /// the row is missing or fails to decode; a null or empty id array gives an empty list without
    /// touching the repository.
    /// </summary>
    public override Task<List<Tuple<string?, TMutableState?>>> GetStates<TMutableState>(Guid connectorId, string?[] dynamicIds, bool allowCache, CancellationToken token)
        where TMutableState : class
    {
        if (dynamicIds is null || dynamicIds.Length == 0)
        {
            return Task.FromResult(new List<Tuple<string?, TMutableState?>>());
        }
        string staticTypeId = MutableStateSerializer.GetStateTypeId<TMutableState>();
        List<Tuple<string?, TMutableState?>> results = new List<Tuple<string?, TMutableState?>>(dynamicIds.Length);
        foreach (string? id in dynamicIds)
        {
            MutableStateCompositeKey key = new MutableStateCompositeKey(connectorId, staticTypeId, id);
            TMutableState? loaded = LoadState(key) as TMutableState;
            results.Add(Tuple.Create<string?, TMutableState?>(id, loaded));
        }
        return Task.FromResult(results);
    }
    public override Task<long> DeleteStates(Guid connectorId, CancellationToken token)
    {
        return Task.FromResult(_repository.DeleteAllMutableStatesForConnectorUser(connectorId, m_userAccountId));
    }
    public override Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
    {
        return Task.FromResult(_repository.DeleteMutableStateAndReportChanges(m_userAccountId, stateKey));
    }
    #endregion
    /// <summary>
    /// Asks the repository for maxCount + 1 rows and uses the extra row only as a signal. For
    /// example, with maxCount 10, 11 rows give hasMore true and the first 10 are kept. Undecodable
    /// rows are dropped after Take, so a page can hold fewer than maxCount entries while hasMore is
    /// still true. A null prefix is sent as an empty string.
    /// </summary>
    protected override Task<(List<Tuple<MutableStateCompositeKey, MutableState?>>, bool hasMore)>
        GetStatesListPage(Guid connectorId, string? typeId, string dynamicIdPrefix, int startOffset, int maxCount, CancellationToken token)
    {
        List<CapsuleRepository.CapsuleMutableStateRecord> page = _repository.ListMutableStates(
            m_userAccountId, connectorId, typeId, dynamicIdPrefix ?? string.Empty, startOffset, maxCount + 1);
        bool moreExist = page.Count > maxCount;
        List<Tuple<MutableStateCompositeKey, MutableState?>> stateList = page
            .Take(maxCount)
            .Select(r => Tuple.Create<MutableStateCompositeKey, MutableState?>(
                r.Key,
                TryDeserialize(r.Key.StaticTypeId, r.EncryptedValue)))
            .Where(t => t.Item2 is not null)
            .ToList();
        return Task.FromResult((stateList, moreExist));
    }
    /// <summary>
    /// A null state returns null and writes nothing. The persisted object gets a new RowVersion on
    /// every write, and gets the current UTC time only when LastUpdated is unset. It is also the
    /// object returned, so callers see the stored row version.
    /// </summary>
    public override Task<MutableState?> SetState(MutableState? state, Guid connectorId, string? dynamicId, OverwriteBehavior overwriteBehavior, CancellationToken token, UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
    {
        if (state is null)
        {
            return Task.FromResult<MutableState?>(null);
        }
        MutableStateCompositeKey key = MutableStateCompositeKey.ForMutableState(state, connectorId, dynamicId);
        // RowVersion and LastUpdated are set on the object returned by Clone, and that object is
        // the one serialized and returned.
        MutableState toPersist = state.Clone();
        toPersist.RowVersion = MutableStateRowVersion.New();
        if (toPersist.LastUpdated == default)
        {
            toPersist.LastUpdated = DateTime.UtcNow;
        }
        // Overwrite skips the existence probe; the other modes pay one extra read to check
        // for a row first.
        if (overwriteBehavior != OverwriteBehavior.Overwrite)
        {
            // Existence is judged on the raw row, so a row that no longer decodes still counts as
            // present for IgnoreIfExists and ThrowIfExists.
            bool found = _repository.GetMutableStateRaw(m_userAccountId, key) is not null;
            if (found)
            {
                // IgnoreIfExists returns the stored state, which can be null if the existing row
                // no longer decodes.
                if (overwriteBehavior == OverwriteBehavior.IgnoreIfExists)
                {
                    return Task.FromResult(LoadState(key));
                }
                if (overwriteBehavior == OverwriteBehavior.ThrowIfExists)
                {
                    throw new MutableStateException($"State already exists for key {key}");
                }
            }
        }
        // Serialize, encode and encrypt run before the store, and nothing here catches their
        // exceptions, so a codec or repository failure reaches the caller and no row is written by
        // this call.
        string xml = MutableStateSerializer.SerializeState(toPersist);
        byte[] plaintext = Encoding.UTF8.GetBytes(xml);
        byte[] cipher = _codec.EncryptBytes(_spaceName, plaintext);
        _repository.SetMutableStateRaw(m_userAccountId, key, cipher);
        return Task.FromResult<MutableState?>(toPersist);
    }
    /// <summary>
    /// Collects every row of this user for the connector, skipping rows that fail to decode, so the
    /// snapshot can have fewer entries than the table.
    /// </summary>
    public override Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
    {
        MutableStateSnapshot snapshot = new MutableStateSnapshot(connectorId);
        foreach (CapsuleRepository.CapsuleMutableStateRecord record in _repository.GetAllMutableStatesForConnector(m_userAccountId, connectorId))
        {
            MutableState? loaded = TryDeserialize(record.Key.StaticTypeId, record.EncryptedValue);
            if (loaded is not null)
            {
                snapshot.Add(record.Key, loaded);
            }
        }
        return Task.FromResult(snapshot);
    }
    /// <summary>
    /// A missing row gives null without calling the codec; otherwise the key's StaticTypeId picks
    /// the type to rebuild.
    /// </summary>
    private MutableState? LoadState(MutableStateCompositeKey key)
    {
        byte[]? cipher = _repository.GetMutableStateRaw(m_userAccountId, key);
        if (cipher is null)
        {
            return null;
        }
        return TryDeserialize(key.StaticTypeId, cipher);
    }
    /// <summary>
    /// Null or empty bytes return null before any decryption. Every exception from decryption
    /// (wrong key or altered bytes), UTF-8/XML parsing or the serializer is logged with space and
    /// type and turned into null. A false result from TryCreateState also gives null, but without a
    /// log entry.
    /// </summary>
    private MutableState? TryDeserialize(string? staticTypeId, byte[]? cipherBytes)
    {
        if (cipherBytes is null || cipherBytes.Length == 0)
        {
            return null;
        }
        try
        {
            byte[] plain = _codec.DecryptBytes(_spaceName, cipherBytes);
            XDocument xDoc = XDocument.Parse(Encoding.UTF8.GetString(plain));
            return MutableStateSerializer.TryCreateState(out MutableState? state, staticTypeId, xDoc.Root) ? state : null;
        }
        catch (Exception ex)
        {
            Loggers.MutableState.Warning(ex, "Capsule mutable-state decode failed (space={space}, type={type})",
                _spaceName, staticTypeId);
            return null;
        }
    }
    /// <summary>
    /// Merging is reported as unsupported, matching Merge returning null.
    /// </summary>
    public override bool CanBeMerged { get { return false; } }
    public override bool CanBeDetached { get { return true; } }
    public override bool IsAvailable { get { return true; } }
    public override Task<MutableStateProviderBase?> Merge(MutableStateProviderBase targetProvider, CancellationToken token)
    {
        // Capsule-backed providers do not participate in merging.
        return Task.FromResult<MutableStateProviderBase?>(null);
    }
}
