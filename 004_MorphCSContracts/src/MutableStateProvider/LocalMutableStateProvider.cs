/*
 * Stores mutable state objects in a SQLite-backed repository, keyed by a composite of connector
 * id, state type id and dynamic id. Every read loads raw records and passes them through
 * TryDeserializeState, which parses the stored XML and then applies the record's stored row
 * version and timestamp. Every write clones the state, stamps a new row version, serializes it and
 * hands it to the repository. The result is rebuilt from the record the repository returns, not
 * from the object passed in. The explicit IMutableStateProviderWithCas members forward a
 * caller-supplied row version for compare-and-swap writes and deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;

namespace Morph.CSContracts.MutableStateProvider
{
    public partial class LocalMutableStateProvider : MutableStateProviderBase, IMutableStateProviderWithCas
    {
        /// <summary>
        /// Backing store used by every read, write and delete in this class; the generic argument
        /// fixes its encryption container type.
        /// </summary>
        SqliteMutableStateRepository<IRepositoryEncryptionContainer> repository;
        public LocalMutableStateProvider()
        {

        }
        public override Task<bool> Initialize(CancellationToken token)
        {
            return Task.FromResult(false);
        }
        public override Task<TMutableState?> GetState<TMutableState>(Guid connectorId, string dynamicId, bool allowCache, CancellationToken token) where TMutableState : class
        {
            // Builds the key from TMutableState's own type id and defers to the key-based
            // overload, which also does the as-cast to TMutableState.
            return GetState<TMutableState>(MutableStateCompositeKey.ForMutableStateType<TMutableState>(connectorId, dynamicId), token);
        }
        public override async Task<MutableState?> GetState(Guid connectorId, string typeId, string dynamicId, bool allowCache, CancellationToken token)
        {
            // The key is built from the given type id string, and key.StaticTypeId is what
            // deserialization uses to choose the concrete state type.
            MutableStateCompositeKey key = MutableStateCompositeKey.ForTypeId(connectorId, typeId, dynamicId);
            SqliteMutableRecord? data = await repository.LoadMutableStateRecordData(key, token);
            if (data is not { } dataValue)
            {
                Loggers.MutableState.Verbose("No state found for {connectorId}: {typeName} with key '{key}'.", LogTools.ObfuscateIfVerbose(key?.ToString()));
                return null;
            }
            // A record that exists but has an empty raw value counts as a deserialization failure
            // here and yields null, the same as a missing record.
            if (!TryDeserializeState(out MutableState? resultState, key.StaticTypeId, dataValue))
            {
                Loggers.MutableState.Verbose("Failed to deserialize state found for {connectorId}: {typeName} with key '{key}'.", LogTools.ObfuscateIfVerbose(key?.ToString()));
                return null;
            }
            Loggers.MutableState.Verbose("Returning state for {connectorId}: {typeName} with key '{key}'.", LogTools.ObfuscateIfVerbose(key?.ToString()));
            return resultState;
        }
        public override async Task<List<Tuple<string, TMutableState>>> GetStates<TMutableState>(Guid connectorId, string[] dynamicIds, bool allowCache, CancellationToken token)
        {
            // Null and empty id arrays both return an empty list without touching the repository.
            if (dynamicIds is null or { Length: 0 })
            {
                return new List<Tuple<string, TMutableState>>(0);
            }
            List<MutableStateCompositeKey> keys = dynamicIds.Select((string id) => MutableStateCompositeKey.ForMutableStateType<TMutableState>(connectorId, id)).ToList();
            // One type id serves every record because all keys in this call share TMutableState.
            string stateTypeId = MutableStateSerializer.GetStateTypeId<TMutableState>();
            List<Tuple<string, TMutableState>> results = new(keys.Count);
            List<Tuple<string, SqliteMutableRecord?>> rawResults = await repository.BulkLoadMutableStateRecordData(keys, token);
            foreach (var item in rawResults)
            {
                // Each raw result produces an entry, so an id whose record is missing or
                // unreadable appears with a null state rather than being dropped; entry order
                // follows the repository's result list.
                results.Add(new Tuple<string, TMutableState>(item.Item1, TryDeserializeState(out MutableState? obj, stateTypeId, item.Item2) ? (obj as TMutableState) : default(TMutableState)));
            }
            return results;
        }
        public override async Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
        {
            MutableStateSnapshot result = new(connectorId);
            Loggers.MutableState.Verbose("Loading all states for {connectorId}", LogTools.ObfuscateIfVerbose(connectorId));
            List<Tuple<MutableStateCompositeKey, SqliteMutableRecord?>> records = await repository.GetAllRecordsForConnector(connectorId, token);
            foreach (Tuple<MutableStateCompositeKey, SqliteMutableRecord?> rec in records)
            {
                // Records without a value, or whose XML cannot be turned into a state, are left
                // out of the snapshot without any log entry.
                if (rec.Item2.HasValue && TryDeserializeState(out var entry, rec.Item1.StaticTypeId, rec.Item2))
                {
                    result.Add(rec.Item1, entry);
                }
            }
            return result;
        }
        public override Task<long> DeleteStates(Guid connectorId, CancellationToken token)
        {
            Loggers.MutableState.Verbose("Deleting all states for {connectorId}", LogTools.ObfuscateIfVerbose(connectorId));
            // Returns the repository's count for the connector-wide delete unchanged.
            return repository.DeleteAllRecordsForId(connectorId, token);
        }
        public override async Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
        {
            Loggers.MutableState.Verbose("Deleting state with {stateKey} and softDelete?{softDelete}", LogTools.ObfuscateIfVerbose(stateKey?.ToString()), softDelete);
            return await repository.DeleteState(stateKey, softDelete, token);
        }
        async Task<long> IMutableStateProviderWithCas.DeleteState(MutableStateCompositeKey stateKey, bool softDelete, MutableStateRowVersion requiredRowVersion, CancellationToken token)
        {
            Loggers.MutableState.Verbose("Deleting state with {stateKey}, softDelete?{softDelete}, rowVersion {rowVersion}", LogTools.ObfuscateIfVerbose(stateKey?.ToString()), softDelete, requiredRowVersion);
            // Identical to the plain DeleteState except that requiredRowVersion is passed through,
            // so the repository can apply it as a compare-and-swap condition.
            return await repository.DeleteState(stateKey, softDelete, requiredRowVersion, token);
        }
        protected override async Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool hasMore)> GetStatesListPage(Guid connectorId, string typeId, string dynamicIdPrefix, int startOffset, int maxCount, CancellationToken token)
        {
            dynamicIdPrefix ??= string.Empty;
            // The capacity is only an initial size; the list grows past maxCount / 2 as needed.
            List<Tuple<MutableStateCompositeKey, MutableState>> result = new(maxCount / 2);
            bool More = false;
            List<Tuple<MutableStateCompositeKey, SqliteMutableRecord?>> rawResults =
                await repository.ListStates(connectorId, typeId, dynamicIdPrefix, maxCount + 1, startOffset, token);
            foreach (Tuple<MutableStateCompositeKey, SqliteMutableRecord?> item in rawResults)
            {
                // The limit counts added entries, not rows read. Rows with no value or that fail
                // to deserialize are skipped but still consumed. For example, 11 rows with one
                // unreadable give 10 entries and More stays false.
                if (result.Count >= maxCount)
                {
                    More = true;
                    break;
                }
                MutableState? stateEntry = null;
                if (item.Item2.HasValue)
                {
                    TryDeserializeState(out stateEntry, item.Item1.StaticTypeId, item.Item2);
                }
                if (stateEntry != null)
                {
                    result.Add(Tuple.Create(item.Item1, stateEntry));
                }
            }
            return new(result, More);
        }
        public override async Task<MutableState?> SetState(MutableState state, Guid connectorId, string dynamicId, OverwriteBehavior overwriteBehavior, CancellationToken token, UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
        {
            // A null state is a no-op that returns null without touching the repository.
            if (state is null)
            {
                return null;
            }
            MutableStateCompositeKey key = MutableStateCompositeKey.ForMutableState(state, connectorId, dynamicId);
            MutableState newState = state.Clone();
            // a unique row-version is already issued at this point
            newState.RowVersion = MutableStateRowVersion.New();
            string rawValue = MutableStateSerializer.SerializeState(newState);
            Loggers.MutableState.Verbose("Setting state with {connectorId}: {typeName} as {dynamicId}, overwrite={behavior}, updateStrategy={updateStrategy}", LogTools.ObfuscateIfVerbose(connectorId), LogTools.ObfuscateIfVerbose(newState.GetType().Name), LogTools.ObfuscateIfVerbose(dynamicId), overwriteBehavior, updateStrategy);

            // The first flag is true only for OnlyIfNewer. Where the CAS overload passes an
            // expected version, this call passes MutableStateRowVersion.Empty. For Force, the
            // repository receives CancellationToken.None, so only the wait below can be cancelled.
            Task<SqliteMutableRecord?> dbOperation = repository.ReplaceMutableStateRecordData(key, rawValue, newState.LastUpdated, updateStrategy == UpdateStrategy.OnlyIfNewer, false, overwriteBehavior, MutableStateRowVersion.Empty, newState.RowVersion, updateStrategy == UpdateStrategy.Force ? CancellationToken.None : token);

            SqliteMutableRecord? dbResult;
            if (updateStrategy == UpdateStrategy.Force)
            {
                // Fire the DB write without passing the cancellation token to it —
                // this ensures the write runs to completion in the background even if
                // the caller's token fires. We race against the caller's token to
                // avoid blocking the caller.
                TaskCompletionSource<SqliteMutableRecord?> cancelSource = new();
                // If the token fires first, the result is null and SetState returns null even
                // though the write may still finish. An already-cancelled token runs this callback
                // at once, during Register.
                CancellationTokenRegistration registration = token.Register(() => cancelSource.TrySetResult(null));
                try
                {
                    // WhenAny returns the task that finished first, and Unwrap yields its result;
                    // a faulted DB task rethrows here.
                    dbResult = await Task.WhenAny(dbOperation, cancelSource.Task).Unwrap();
                }
                finally
                {
                    // Disposing the registration stops a later cancellation from touching the
                    // already-completed race.
                    registration.Dispose();
                }
            }
            else
            {
                dbResult = await dbOperation;
            }

            // The returned state is rebuilt from the record the repository gives back. A null
            // record means the repository wrote nothing or returned nothing, and the caller gets
            // null either way.
            if (dbResult is not { } dbRecord || !TryDeserializeState(out MutableState? entry, key.StaticTypeId, dbRecord))
            {
                return null;
            }
            return entry;
        }
        Task<MutableState?> IMutableStateProviderWithCas.SetState(MutableState entry, Guid connectorId, string dynamicId, MutableStateRowVersion requiredRowVersion, CancellationToken token)
        {
            if (entry is null)
            {
                return Task.FromResult<MutableState?>(null);
            }
            // The key is derived from the entry itself, so its type id comes from the state's
            // runtime type.
            MutableStateCompositeKey key = MutableStateCompositeKey.ForMutableState(entry, connectorId, dynamicId);
            return SetState(entry, key, requiredRowVersion, token);
        }
        /// <summary>
        /// Key-based read shared with the generic override above. If the stored type is not
        /// TMutableState, the as-cast returns null instead of throwing.
        /// </summary>
        public async Task<TMutableState?> GetState<TMutableState>(MutableStateCompositeKey key, CancellationToken token) where TMutableState : MutableState
        {
            SqliteMutableRecord? data = await repository.LoadMutableStateRecordData(key, token);
            if (data is not { } dataValue)
            {
                Loggers.MutableState.Verbose("No state found for {connectorId}: {typeName} with key '{key}'.", LogTools.ObfuscateIfVerbose(key.ToString()));
                return null;
            }
            if (!TryDeserializeState(out MutableState? resultState, key.StaticTypeId, dataValue))
            {
                Loggers.MutableState.Verbose("Failed to deserialize state found for {connectorId}: {typeName} with key '{key}'.", LogTools.ObfuscateIfVerbose(key.ToString()));
                return null;
            }
            Loggers.MutableState.Verbose("Returning state for {connectorId}: {typeName} with key '{key}'.", LogTools.ObfuscateIfVerbose(key.ToString()));
            return resultState as TMutableState;
        }
        /// <summary>
        /// Compare-and-swap write: the repository receives expectedRowVersion together with the
        /// newly issued row version. A null result from the repository makes this return null.
        /// </summary>
        public async Task<MutableState?> SetState(MutableState? state, MutableStateCompositeKey key, MutableStateRowVersion expectedRowVersion, CancellationToken token)
        {
            if (state is null)
            {
                return null;
            }
            // The fresh row version is set on the copy, and that copy is what gets serialized and
            // stored.
            MutableState newState = state.Clone();
            // a unique row-version is already issued at this point
            newState.RowVersion = MutableStateRowVersion.New();
            string rawValue = MutableStateSerializer.SerializeState(newState);
            Loggers.MutableState.Verbose("Setting state with {state}, typeId {typeId}, rowVersion {rowVersion}", LogTools.ObfuscateIfVerbose(key.ToString()), LogTools.ObfuscateIfVerbose(newState.GetType().Name), expectedRowVersion);
            SqliteMutableRecord? dbResult = await repository.ReplaceMutableStateRecordData(key, rawValue, newState.LastUpdated, expectedRowVersion, newState.RowVersion, token);
            if (dbResult is not { } dbRecord || !TryDeserializeState(out MutableState? entry, key.StaticTypeId, dbRecord))
            {
                return null;
            }
            return entry;
        }
        /// <summary>
        /// Shared by every read and write path. It returns false, with entry null, for a missing
        /// record or empty raw value. Malformed XML is not caught: XElement.Parse throws and the
        /// exception reaches the caller.
        /// </summary>
        private static bool TryDeserializeState(out MutableState? entry, string typeName, SqliteMutableRecord? record)
        {
            if (!record.HasValue || string.IsNullOrEmpty(record.Value.RawValue))
            {
                entry = null;
                return false;
            }
            SqliteMutableRecord recordValue = record.Value;
            if (!MutableStateSerializer.TryCreateState(out entry, typeName, System.Xml.Linq.XElement.Parse(recordValue.RawValue)))
            {
                return false;
            }
            // The stored row-version column takes precedence over whatever the serialized XML
            // held, which keeps CAS checks in line with the database row.
            if (!string.IsNullOrWhiteSpace(recordValue.RowVersion))
            {
                entry.RowVersion = MutableStateRowVersion.Parse(recordValue.RowVersion);
            }
            // A stored timestamp likewise overwrites LastUpdated; when the column is null, the
            // deserialized value is kept.
            if (recordValue.TimestampUTC is { } dailyValue)
            {
                entry.LastUpdated = dailyValue;
            }
            return true;
        }
        /// <summary>
        /// CanBeMerged is false, consistent with Merge below returning null, while detaching is
        /// allowed and the provider always reports itself available.
        /// </summary>
        public override bool CanBeMerged => false;
        public override bool CanBeDetached => true;
        public override bool IsAvailable => true;
        public override Task<MutableStateProviderBase?> Merge(MutableStateProviderBase targetProvider, CancellationToken token)
        {
            // Merging is not supported, so the result is always null whatever target is given.
            return Task.FromResult<MutableStateProviderBase?>(null);
        }
    }
}
