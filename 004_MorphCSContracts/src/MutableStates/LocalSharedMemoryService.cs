using System;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.MutableStates
{
	/// <summary>
    /// A local implementation of <see cref="ISharedMemoryShim"/>.
	/// </summary>
	public class LocalSharedMemoryService: ISharedMemoryShim
    {
	    private readonly LocalMutableStateProvider _mutableStateProvider;

	    /// <summary>
        /// Default constructor.
	    /// </summary>
	    /// <param name="mutableStateProvider"></param>
	    public LocalSharedMemoryService(LocalMutableStateProvider mutableStateProvider)
        {
            _mutableStateProvider = mutableStateProvider;
        }

	    #region Interface Implementations
	    public Task<Cell> Remember(
		    FSharpOption<string> spaceName
		    ,ShareMemoryRememberRequest request
		    ,CancellationToken token)
	    {
		    // Use overloaded method
		    return Remember(spaceName, request.Key, request.Value, request.OverwriteBehavior, token);
	    }
	    
        /// <summary>
        /// Remembers the given key and value in shared memory space.
        /// </summary>
        /// <param name="spaceName">The name of the shared memory space. 
        ///                         If None, the global memory space is used.</param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="overwriteBehavior">Determines how to behave in memory of an already existing key.</param>
        /// <param name="token"></param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="key"/> is too long.</exception>
        /// <remarks>
        ///    <para>
        ///      Keys may include forward slashes as a logical path-like delimiter.
        ///      An example is "my/key/name". For all intents, this is treated as a normal key name.
        ///      The notion of a delimiter is there just for users to conceptualize keys the same
        ///      way as is done in other contexts on significant platforms.
        ///    </para>
        /// </remarks>
        public async Task<Cell> Remember(
	        FSharpOption<string> spaceName,
	        string key,
            Cell value, 
            OverwriteBehavior overwriteBehavior,
            CancellationToken token)
        {
	        // A null key throws ArgumentNullException here, before ValidateKey builds a composite
	        // key from it.
	        if( key is null )
		        throw new ArgumentNullException(nameof(key));
	        
            ValidateKey(key, true);
            
            var sharedMemory = SharedMemoryState.FromCell(value, $@"{Environment.UserDomainName}\{Environment.UserName}");

            // The entry always goes under GlobalMemoryTag whatever spaceName holds. Writes use
            // UpdateStrategy.OnlyIfNewer.
            var result = await _mutableStateProvider.SetState(
	                sharedMemory,
	                MutableStateCompositeKey.GlobalMemoryTag,
	                key,
	                overwriteBehavior,
	                token,
	                UpdateStrategy.OnlyIfNewer);
            // A null or non-SharedMemoryState result from the provider comes back as Cell.Nothing.
            return (result as SharedMemoryState)?.ToCell() ?? Cell.Nothing;
        }

        /// <summary>
        /// Obtains a value for the given key from shared memory.
        /// </summary>
        /// <param name="spaceName">The name of the shared memory space. 
        ///                         If None, the global memory space is used.</param>
        /// <param name="key"></param>
        /// <param name="failIfMissing"></param>
        /// <param name="token"></param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="key"/> is too long.</exception>
        /// <exception cref="MissingKeyException">Only if <paramref name="failIfMissing"/>
        /// is set to <c>true</c> and the value missing in shared memory.</exception>
        /// <remarks>
        ///    <para>
        ///      Keys may include forward slashes as a logical path-like delimiter.
        ///      An example is "my/key/name". For all intents, this is treated as a normal key name.
        ///      The notion of a delimiter is there just for users to conceptualize keys the same
        ///      way as is done in other contexts on significant platforms.
        ///    </para>
        /// </remarks>
        public async Task<Cell> Recall(
	        FSharpOption<string> spaceName,
	        string key, 
            bool failIfMissing,
            CancellationToken token)
        {
	        if( key is null )
		        throw new ArgumentNullException(nameof(key));
	        
            ValidateKey(key, true);
            
            var result = await _mutableStateProvider.GetState<SharedMemoryState>(
		            MutableStateCompositeKey.GlobalMemoryTag,
		            key,false, token);

	        // A missing entry throws only when failIfMissing is true. Otherwise the caller gets an
	        // error cell, not an exception.
	        if(result == null && failIfMissing)
		        throw new MissingKeyException();
	        
            return result?.ToCell() ?? Cell.NewError("State not found.");
        }
	    
        /// <summary>
        /// Removes a record with the given key from the specified memory space.
        /// </summary>
        /// <returns>A count of elements deleted. Either 0 or 1 as of <c>4.0.0.8</c>.</returns>
        public async Task<long> Forget(
	        FSharpOption<string> spaceName,
	        string key,
	        bool failIfMissing,
	        CancellationToken token)
        {
	        if( key is null )
		        throw new ArgumentNullException(nameof(key));
	        
		    ValidateKey(key, true);
	        
            // The provider never fails on a missing key and deletes for good (no soft delete). This
            // method applies failIfMissing itself from the deleted count, so the delete is attempted first.
            var result = await _mutableStateProvider.DeleteState(
	                    MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(
		                    MutableStateCompositeKey.GlobalMemoryTag,
		                    key),
		            softDelete: false,
		            token);

            // A result below 1 means nothing was deleted.
            if(failIfMissing && result < 1)
	            throw new MissingKeyException();
            
            return result;
        }
        
        /// <summary>
        /// Lists the data in shared memory having keys starting with the key prefix.
        /// </summary>
        /// <param name="keyPrefix"></param>
        /// <param name="spaceName"></param>
        /// <param name="offset">Specifies the offset as a number of records for pagination.</param>
        /// <param name="maxCount">A test to limit the query to only so many records.</param>
        /// <returns>A list of values having keys staring with the given key prefix.</returns>
        public async Task<List<SharedMemoryListRecord>> List(FSharpOption<string> spaceName, string keyPrefix,
	        CancellationToken token, int offset = 0, int maxCount = 0)
        {
	        if( keyPrefix is null )
		        throw new ArgumentNullException(nameof(keyPrefix));
	        
            ValidateKey(keyPrefix, true);
            
            var records = new List<SharedMemoryListRecord>();
            
            // Offset and maxCount pass straight through to the provider.
            foreach (var item in await _mutableStateProvider.ListStates(
			            MutableStateCompositeKey.GlobalMemoryTag,
			            MutableStateSerializer.GetStateTypeId<SharedMemoryState>(),
			            keyPrefix,
			            offset,
			            maxCount: maxCount,
			            token)
		            .ConfigureAwait(false))
            {
                // An item that is not a SharedMemoryState lists as Nothing with a null author,
                // though its LastUpdated is still reported.
                var state = item.Item2 as SharedMemoryState;
                var value = state?.ToCell() ?? Cell.Nothing;
                var author = state?.Author;
	            records.Add( new SharedMemoryListRecord(item.Item1.DynamicId, value, author, item.Item2?.LastUpdated) );
            }

            return records;
        }
        
        #region Increment Shared Value

        /// <summary>
        /// Increments a value in shared memory atomically.
        /// </summary>
        /// <param name="spaceName"></param>
        /// <param name="key">The key to the value to increment.</param>
        /// <param name="value">The numeric amount to add.</param>
        /// <param name="missingKeyBehavior">
        /// Directs the function as to how to behave if the key doesn't exist.
        /// </param>
        /// <returns>The incremented value.</returns>
        public async Task<Cell> Increment(FSharpOption<string> spaceName, string key, Cell value,
	        MissingKeyBehavior missingKeyBehavior, CancellationToken token)
        {
	        if( key is null )
		        throw new ArgumentNullException(nameof(key));
	        
            const Int32 maxTryCount = 3;

            // A new Random per call is used only for the retry delay.
            var random = new Random();
            
	        ValidateKey(key, true);
	        
            // The author is the domain and user of the running process.
            var user = $@"{Environment.UserDomainName}\{Environment.UserName}";

            // Non-numeric deltas are rejected before anything is read or written.
            if (!(value is Cell.Number deltaCell))
            {
                throw new InvalidOperationException("Don't use this function for non-numeric increments.");
            }

            // Make sure we have a valid shared memory object from the main value.
            var deltaShared = SharedMemoryState.FromCell(value, user);
            
            // FromCell returning null for the delta is reported against the value argument.
            if(deltaShared is null ) throw new ArgumentNullException(nameof(value));
            
            // The composite key is built once and reused on every try. Only its tag and key matter
            // here, not the value it was built from.
            var compositeKey = MutableStateCompositeKey.ForMutableState(
                deltaShared.CloneWithNewVersion(),
                MutableStateCompositeKey.GlobalMemoryTag,
                key);
            
            // Try the optimistic concurrency safe operation some number of times.
            for ( int tryIndex = 0; tryIndex < maxTryCount; ++tryIndex )
            {
	            try
	            {
		            MutableState? mutableState =
			            await _mutableStateProvider.GetState<SharedMemoryState>(compositeKey, token);
		            
		            Cell? result = (mutableState as SharedMemoryState)?.ToCell();
		            // A missing entry yields MutableStateRowVersion.Empty. That row version is
		            // passed to SetState, so a write made by someone else since this read can
		            // surface as the OptimisticConcurrencyException retried below.
		            var oldRowVersion = mutableState?.RowVersion ?? MutableStateRowVersion.Empty;

		            // Adjust the result according to the missing key behavior setting.
		            SharedMemoryState newState;
		            // A missing key (when allowed) or a stored Nothing counts as zero, so the
		            // delta itself becomes the new value. With no entry and a delta of 5, 5 is
		            // stored; with 7 stored and a delta of 3, 10 is stored.
		            if (result is null)
		            {
			            if (missingKeyBehavior == MissingKeyBehavior.ThrowIfMissing)
				            throw new MissingKeyException();
			            
			            // What's here is the presumption of wanting an empty start, which is zero.
			            newState = (SharedMemoryState) deltaShared.CloneWithNewVersion();
		            }
		            else if (result.IsNothing)
		            {
			            // What's here is the presumption of wanting an empty start, which is zero.
			            newState = (SharedMemoryState) deltaShared.CloneWithNewVersion();
		            }
		            else
		            {
			            // Calculate the new state value.
			            if (result is Cell.Number resultCell)
				            newState = SharedMemoryState.FromCell(
					            Cell.NewNumber(resultCell.Item + deltaCell.Item), user);
			            else
				            throw new InvalidOperationException("Internal error. Numeric increment failure.");
		            }

		            MutableState returnState = await _mutableStateProvider.SetState(
				            newState,
				            compositeKey,
				            oldRowVersion,
				            token);

		            if (returnState is SharedMemoryState sharedMemory)
		            {
			            return sharedMemory.ToCell();
		            }

		            Loggers.Drivers.Error("Mutable returned unexpected type.");
		            throw new InvalidOperationException("Mutable state provider returned unsupported type.");
	            }
	            catch (OptimisticConcurrencyException) when (tryIndex < 2)
	            {
		            // We'll snooze a bit and try again.
		            Loggers.Drivers.Debug("Optimistic concurrency error occurred. Snoozing before retrying ...");
		            // Random.Next(10, 100) waits 10 to 99 ms. The jitter keeps concurrent writers
		            // from retrying in lockstep. Cancelling the token during the wait ends the
		            // loop with a cancellation exception.
		            await Task.Delay(random.Next(10, 100), token);
	            }
            }
            
            // Operation didn't succeed.
            throw new OptimisticConcurrencyException();
        }

        private Boolean ValidateKey(string a, Boolean b)
        {
            MutableStateCompositeKey compositeKey = MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(MutableStateCompositeKey.GlobalMemoryTag, a);
            var num = compositeKey.ToString().Length;
            // The limit of 260 applies to the whole rendered composite key, tag and type prefix
            // included, not just to the caller's key.
            if (num <= 260)
            {
                return true;
            }

            // The reported maximum subtracts the length of the composite built with an empty key.
            // If that renders as 40 characters, the message says 220.
            var num2 = MutableStateCompositeKey.ForMutableStateType<SharedMemoryState>(MutableStateCompositeKey.GlobalMemoryTag, String.Empty).ToString().Length;
            if (b)
            {
                // With b true an over-long key always throws. False comes back only when b is
                // false.
                throw new ArgumentException($"Key is too long. Maximum name length is {260 - num2} characters.");
            }

            return false;
        }

        /// <summary>
        /// Fetches values from shared memory given a list of key value strings.
        /// <param name="spaceName">The name of the shared memory space.</param>
        /// If the key value string names a key is not in the shared memory
        /// under the current key name space, then the value asked for is
        /// a .NET error value to the effect that the value is missing.
        /// </summary>
        /// <returns><see cref="SharedMemoryListRecord"/> list, one for each key passed.</returns>
        public async Task<System.Collections.Generic.List<SharedMemoryListRecord>> FetchValues(FSharpOption<string> spaceName, string[] keys, CancellationToken token)
        {
            // The method group binds to the single-argument overload. Blank keys are dropped
            // silently, so the result can hold fewer records than keys passed, and an over-long
            // key throws.
            var validNames = keys.Where(ValidateKey).ToArray();
            // [IMPLNOTE: See DataFrameSerializer notes for why types aren't enumerated here.]
            List<Tuple<String, SharedMemoryState>>? listOfKeyObjectPairs = await _mutableStateProvider.GetStates<SharedMemoryState>(
                MutableStateCompositeKey.GlobalMemoryTag,
                validNames,
                allowCache: false,
                token);

            var records = new List<SharedMemoryListRecord>();
            
            foreach (var pair in listOfKeyObjectPairs)
            {
                Tuple<String, SharedMemoryState> item = pair;
                String key = item.Item1;

                var state = item.Item2;
                // A pair with a null state becomes an error cell rather than being skipped.
                Cell value = state?.ToCell() ?? Cell.NewError("Internal error converting state to cell value.");

                String? author = state?.Author;

                records.Add( new SharedMemoryListRecord(key, value, author, state?.LastUpdated) );
            }

            return records;
        }
        
        /// <summary>
        /// Given a list of keys, attempts to recall the values from share memory in the list.
        /// </summary>
        /// <param name="spaceName">Specifies the memory space to recall into.
        ///                         If <c>None</c>, the global memory space is used.</param>
        /// <param name="keys"></param>
        /// <param name="keyNotFoundOption">See <see cref="SharedMemoryRecallKeyNotFoundOption"/>.</param>
        /// <returns></returns>
        public async Task<System.Collections.Generic.List<SharedMemoryListRecord>> RecallList(FSharpOption<string> spaceName, string[] keys, SharedMemoryRecallKeyNotFoundOption keyNotFoundOption, CancellationToken token)
        {
            // Every valid key is pre-filled with an error cell, so a key the provider does not
            // return still gets a "Key Not Found." record. Duplicate keys share one dictionary
            // entry.
            var keyErrorList = new Dictionary<string, Cell>();
            // Only blank keys are filtered. Under Throw, any blank key fails the whole call before
            // the provider is read.
            var validNames = keys.Where(a => ValidateKey(a)).ToArray();
            if (validNames.Length != keys.Length && keyNotFoundOption == SharedMemoryRecallKeyNotFoundOption.Fail)
                throw new Exception("Key Not Found.");

            // Initialize our return list
            foreach (var validName in validNames)
                keyErrorList[validName] = Cell.NewError("Key Not Found.");
            
            // [IMPLNOTE: See DataFrameSerializer notes for why types aren't enumerated here.]
            List<Tuple<String, SharedMemoryState>> listOfKeyObjectPairs = await _mutableStateProvider.GetStates<SharedMemoryState>(
                MutableStateCompositeKey.GlobalMemoryTag,
                validNames,
                allowCache: false,
                token);

            var returnList = new List<SharedMemoryListRecord>();

            // Under Throw, this count check fails the call when the provider returns fewer pairs
            // than distinct valid keys.
            if (listOfKeyObjectPairs.Count != keyErrorList.Keys.Count && keyNotFoundOption == SharedMemoryRecallKeyNotFoundOption.Fail )
                throw new Exception("Key Not Found.");
            
            foreach (var item in listOfKeyObjectPairs)
                keyErrorList[item.Item1] = item.Item2?.ToCell() ?? Cell.NewError("Key Not Found.");
            
            // Output follows validNames, so order and duplicates match the input after blank keys
            // are removed.
            foreach (var validName in validNames)
            {
                if( !keyErrorList.TryGetValue(validName, out Cell? cell) )
                    cell = Cell.NewError("Key Not Found.");
                
                // These records carry an empty author and no timestamp, unlike those from
                // FetchValues.
                returnList.Add( new SharedMemoryListRecord(validName, cell, string.Empty, default(DateTime?)) );
            }

            return returnList;
        }
	    
	    #endregion

	    #endregion

	    #region Private Functions

        /// <summary>
        /// Null, empty or whitespace keys return false. Any other key goes through the throwing
        /// check, so an over-long key raises ArgumentException here instead of returning false.
        /// </summary>
        private Boolean ValidateKey(string a)
        {
            Boolean result;
            if (!String.IsNullOrWhiteSpace(a))
            {
                result = ValidateKey(a, true);
            }
            else
            {
                result = false;
            }
            return result;
        }

	    #endregion
    }

}
