/*
 * Stores, reads, deletes, lists and increments named cells in a global shared-memory area held by
 * a mutable-state provider, and falls back to a detached provider when no usable one is supplied.
 * Every keyed operation first runs the key through ValidateKeys, which throws when the composite
 * storage key would pass 260 characters, and then calls the provider under the GlobalMemoryTag
 * namespace. Written values are wrapped in SharedMemoryState objects stamped with the current
 * Windows domain and user as author, and states read back are turned into cells. RecallList looks
 * up a whole dataset column at once and returns a column of the same length in input order.
 */
using Morph.CSContracts.MutableStateProvider;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.MutableStates
{
    public class SharedMemoryService
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so IsTransient stays fixed for the life
        /// of the instance.
        /// </summary>
        private readonly MutableStateProviderBase storageProvider;

        /// <summary>
        /// A null provider, or one whose IsAvailable is false, is replaced by a new detached
        /// provider, so storageProvider is never null after construction.
        /// </summary>
        public SharedMemoryService(MutableStateProviderBase mutableStateProvider)
        {
            if (mutableStateProvider != null && mutableStateProvider.IsAvailable)
                this.storageProvider = mutableStateProvider;
            else
                this.storageProvider = DetachedMutableStateProvider.New();
        }

        /// <summary>
        /// True when the fallback was taken, and also when the caller itself passed an available
        /// detached provider.
        /// </summary>
        public bool IsTransient => this.storageProvider is DetachedMutableStateProvider;

        public Task<Cell> Remember(ShareMemoryRememberRequest request, CancellationToken token)
        {
            return this.Remember(request.Key, request.Value, request.OverwriteBehavior, token);
        }

        public async Task<Cell> Remember(string key, Cell value, OverwriteBehavior overwriteBehavior, CancellationToken token)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            this.ValidateKeys(key, true);

            SharedMemoryState st = SharedMemoryState.FromCell(value, $"{Environment.UserDomainName}\\{Environment.UserName}");
            // OnlyIfNewer is sent along with the caller's overwrite behaviour, and the caller gets
            // back what the provider returns, not the value passed in.
            MutableState state = await this.storageProvider.SetState(
                st,
                MutableStateCompositeKey.GlobalMemoryTag,
                key,
                overwriteBehavior,
                token,
                UpdateStrategy.OnlyIfNewer);

            // A null result or a state of another type yields Cell.Nothing.
            return state as SharedMemoryState == null ?
                Cell.Nothing :
                (state as SharedMemoryState).ToCell();
        }

        public async Task<Cell> Recall(string key, bool failIfMissing, CancellationToken token)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            this.ValidateKeys(key, true);

            // The provider is always told not to fail on a missing key, so this method decides:
            // with failIfMissing it throws MissingKeyException, otherwise a missing key comes back
            // as the default error cell.
            SharedMemoryState result = await this.storageProvider.GetState<SharedMemoryState>(
            MutableStateCompositeKey.GlobalMemoryTag,
            key,
            failIfKeyIsMissing: false,
            token);

            if (result == null && failIfMissing)
                throw new MissingKeyException();

            return result?.ToCell() ?? Cell.NewError(ErrorMessageConstants.DefaultFlexibleErrorMessage);
        }

        public async Task<long> Forget(string key, bool failIfMissing, CancellationToken token)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            this.ValidateKeys(key, true);

            // The provider is told not to fail; instead the returned count is checked, and a count
            // below 1, such as 0 for an absent key, throws only when failIfMissing is set,
            // otherwise that count is returned.
            long result = await this.storageProvider.DeleteState(
            MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(MutableStateCompositeKey.GlobalMemoryTag, key),
            failIfKeyIsMissing: false,
            token);

            if (failIfMissing && result < 1)
                throw new MissingKeyException();

            return result;
        }

        public async Task<List<SharedMemoryListRecord>> List(string keyPrefix, CancellationToken token, int offset = 0, int maxCount = 0)
        {
            if (keyPrefix == null)
                throw new ArgumentNullException("keyPrefix");

            this.ValidateKeys(keyPrefix, true);

            List<SharedMemoryListRecord> records = new List<SharedMemoryListRecord>();
            // Only states with the SharedMemoryState type id under the global tag whose names
            // start with keyPrefix are listed; offset and maxCount, both 0 by default, go to the
            // provider unchanged.
            var results = await this.storageProvider.ListStates(
                MutableStateCompositeKey.GlobalMemoryTag,
                MutableStateSerializer.GetStateTypeId<SharedMemoryState>(),
                keyPrefix,
                offset,
                maxCount,
                token).ConfigureAwait(false);

            foreach (var (key, state) in results)
            {
                // A state that is not a SharedMemoryState still yields a record, with a Nothing
                // value and a null author; LastUpdated is null only when the state itself is null.
                SharedMemoryState memoryState = state as SharedMemoryState;
                Cell value = memoryState?.ToCell() ?? Cell.Nothing;
                string author = memoryState?.Author;
                records.Add(new SharedMemoryListRecord(key.DynamicId, value, author, state?.LastUpdated));
            }

            return records;
        }

        public async Task<Cell> Increment(string key, Cell value, MissingKeyBehavior missingKeyBehavior, CancellationToken token)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            this.ValidateKeys(key, true);

            SharedMemoryState st = SharedMemoryState.FromCell(value, $"{Environment.UserDomainName}\\{Environment.UserName}");
            // Arithmetic and missing-key handling happen inside the provider, and its returned
            // cell is passed through unchanged.
            var state = await this.storageProvider.SharedMemoryAdd(key, st, missingKeyBehavior, token);

            return state;
        }

        /// <summary>
        /// Measures the full composite key, tag and type included, not just the name. The reported
        /// limit is 260 minus the length of the composite key built from an empty name; if that
        /// rendered 40 characters, the message would say 220.
        /// </summary>
        private bool ValidateKeys(string key, bool failWhenLengthExceeded)
        {
            var testKey = MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(MutableStateCompositeKey.GlobalMemoryTag, key);
            if (testKey.ToString().Length > 260)
            {
                var prefixLength = MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(MutableStateCompositeKey.GlobalMemoryTag, string.Empty).ToString().Length;
                if (failWhenLengthExceeded)
                    throw new ArgumentException($"Error: The total shared memory key length exceeds {260 - prefixLength}");
                else
                    return false;
            }

            return true;
        }

        public async Task<List<SharedMemoryListRecord>> FetchValues(string[] keys, CancellationToken token)
        {
            // The one-argument ValidateKeys silently drops null, empty and whitespace keys, but an
            // overlong key still throws and aborts the whole fetch.
            var results = await this.storageProvider.GetStates<SharedMemoryState>(
                MutableStateCompositeKey.GlobalMemoryTag,
                keys.Where(x => this.ValidateKeys(x)).ToArray(),
                failIfKeyIsMissing: false,
                token);

            var records = new List<SharedMemoryListRecord>();
            foreach (var (key, state) in results)
            {
                // Records are built from the provider's results, so their count and order follow
                // that collection rather than the keys array; a null state becomes the default
                // error cell.
                Cell value = state?.ToCell() ?? Cell.NewError(ErrorMessageConstants.DefaultFlexibleErrorMessage);
                var author = state?.Author;
                records.Add(new SharedMemoryListRecord(key, value, author, state?.LastUpdated));
            }

            return records;
        }

        private bool ValidateKeys(string key) => !string.IsNullOrWhiteSpace(key) && ValidateKeys(key, true);

        public async Task<Field> RecallList(
            ModelMetaDataset dataset,
            string colName,
            SharedMemoryRecallKeyNotFoundOption keyNotFoundOption,
            CancellationToken token)
        {
            var defKeyAndValues = new Dictionary<string, Cell>();

            // A null dataset and a missing column both lead to the same ArgumentException.
            Field keyColumn = dataset.Dataset?.GetField(colName);
            if (keyColumn == null)
                throw new ArgumentException($"Error: Column '{colName}' not found in the model's input.");

            string[] keys = new string[keyColumn.Length];
            for (var i = 0; i < keyColumn.Length; i++)
            {
                // Nothing, Boolean and Error cells cannot serve as keys: with the Throw option the
                // whole call fails, otherwise an empty placeholder keeps the row's place so the
                // output stays aligned with the input.
                if (keyColumn[i].IsNothing || keyColumn[i].IsBoolean || keyColumn[i].IsError)
                {
                    if (keyNotFoundOption == SharedMemoryRecallKeyNotFoundOption.Throw)
                        throw new Exception(ErrorMessageConstants.DefaultFlexibleErrorMessage);
                    else
                        keys[i] = string.Empty;

                    continue;
                }

                // Each usable key is seeded with an error cell, and repeated keys share one entry,
                // so the dictionary holds distinct keys only.
                keys[i] = keyColumn[i].ToString();

                //initialize bad values
                defKeyAndValues[keys[i]] = Cell.NewError(ErrorMessageConstants.DefaultFlexibleErrorMessage);
            }

            // Placeholders are filtered out before the lookup, while duplicate keys are still sent
            // as they appear.
            var states = await this.storageProvider.GetStates<SharedMemoryState>(
                MutableStateCompositeKey.GlobalMemoryTag,
                keys.Where(x => !string.IsNullOrEmpty(x) && this.ValidateKeys(x, true)).ToArray(),
                failIfKeyIsMissing: false,
                token);

            ColumnBuilder builder = new ColumnBuilder();

            // With the Throw option, any gap between the number of returned states and the number
            // of distinct keys fails the call, so one missing key rejects the whole column.
            if (states.Count != defKeyAndValues.Keys.Count && keyNotFoundOption == SharedMemoryRecallKeyNotFoundOption.Throw)
                throw new Exception(ErrorMessageConstants.DefaultFlexibleErrorMessage);

            foreach (var (key, stateValue) in states)
            {
                //update values
                defKeyAndValues[key] = stateValue?.ToCell() ?? Cell.NewError(ErrorMessageConstants.DefaultFlexibleErrorMessage);
            }

            //Build Column respecting indices
            foreach (var key in keys)
            {
                // Placeholder rows become error cells. Example without Throw: input a, Nothing, a
                // gives keys a, empty, a and output value of a, error, value of a.
                builder.Add(defKeyAndValues.TryGetValue(key, out Cell value) ?
                    value :
                    Cell.NewError(ErrorMessageConstants.DefaultFlexibleErrorMessage));
            }

            // The output field name is fixed whatever colName is.
            return new Field("ShareMemoryRecalledValues", builder.ToColumn());
        }
    }
}
