using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Morph.CSContracts.MutableStates;

namespace Morph.CSContracts.MutableStateProvider {

   /// <summary>
   ///  The MutableStateStorage caches all records in a lightweight dictionary for a specified duration of time.
   /// By default a record expires one hour after it was stored, and expired records are purged at most every 30 minutes.
   /// Both durations can be adjusted through the RecordExpirationTime and ExpirationScanFrequency properties.
   /// </summary>
   public class MutableStateCache {

      /// <summary>
      /// By default it is 1 hour, i.e. 1 hour after storing a storage record the record expires and is purged from storage table
      /// </summary>
      private TimeSpan recordExpirationTime = TimeSpan.FromHours (1);

      /// <summary>
      /// How frequently the threads checks for expired records. Such check will not be performed more frequently than this
      /// </summary>
      private TimeSpan expirationScanFrequency = TimeSpan.FromMinutes (30.0);

      /// <summary>
      /// The answer to the question "when did we last requested the purging of storage records?" 
      /// The purging may be requested by storage record lookup operations.
      /// </summary>
      private DateTime lastExpirationScanningWasRequestedUTC = DateTime.UtcNow;

      /// <summary>
      /// The storage table dictionary is indexed by the composite key and values are combinations of a record of mutable state and the time
      /// when the record expires
      /// </summary>
      private readonly ConcurrentDictionary<MutableStateCompositeKey, State> stateTable =
         new ConcurrentDictionary<MutableStateCompositeKey, State> ();


      public MutableStateCache () { }


      /// <summary>
      /// A new value applies only to records stored afterwards.
      /// </summary>
      public TimeSpan RecordExpirationTime {
         get { return recordExpirationTime; }
         set { recordExpirationTime = value; }
      }


      /// <summary>
      /// This is compared against the time since the last scan request; zero or a negative value
      /// lets every successful lookup start a scan.
      /// </summary>
      public TimeSpan ExpirationScanFrequency {
         get { return expirationScanFrequency; }
         set { expirationScanFrequency = value; }
      }


      /// <summary>
      /// Separate the state table dictionary implementation, so the dependence on those implmentation detail were confined 
      /// to the local component (in particuar the collection view of the underlying state table)
      /// </summary>
      /// <returns>A collection view of the underlying state table</returns>
      private ICollection<KeyValuePair<MutableStateCompositeKey, State>> GetStateTableEnumerator () {
         return stateTable;
      }


      /// <summary>
      /// Access the cache size
      /// </summary>
      public Int32 Count =>
         stateTable.Count;


      /// <summary>
      /// Store the state of a mutable element presented by an expression
      /// </summary>
      /// <param name="key">Key to cache the state under</param>
      /// <param name="value">Mutable state instance to cache; null removes the record stored under the key</param>
      /// <param name="explicitExpirationTime">Time to keep this mutable state record if the value of the explicitly 
      /// specified in the paramenter is not null or the global default configuration, otherwise</param>
      public void Set (
         MutableStateCompositeKey key,
         MutableState value,
         TimeSpan? explicitExpirationTime = null
         ) {
         // A null value never gets stored; it removes any record under the key instead.
         if (value == null) {
            Invalidate (key);
            return;
         }

         // The expiration is fixed at store time from the current RecordExpirationTime, so
         // changing that property later does not affect records that are already cached. Example:
         // a one hour default at 12:00 gives 13:00.
         var expirationTime = DateTime.UtcNow + (explicitExpirationTime ?? RecordExpirationTime);

         // Both the add and the update branch build a fresh State, so a repeated Set always
         // restarts the expiration time for the key.
         _ = stateTable.AddOrUpdate  (key, new State (value, expirationTime), (_, _) => new State (value, expirationTime));
      }


      /// <summary>
      /// Lookup a record in storage
      /// </summary>
      /// <param name="key">Key the state was cached under</param>
      /// <param name="value">The storage state value, if any found in the cache</param>
      /// <returns>True if found the statae for the given key, false otherwise (including when the state is found but expired)</returns>
      public bool TryGet (
         MutableStateCompositeKey key,
         out MutableState value
         ) {
         var currentTime = DateTime.UtcNow;

         if (!stateTable.TryGetValue (key, out var state)) {
            value = null;
            return false;
         }

         // check that the storage record was found, but already expired
         // and remove the expired record right away

         if (state.ExpirationTime <= currentTime) {

            #region Attempt to remove expired record

            // Going through the ICollection view removes the pair only while the key still maps to
            // this exact State, so a record refreshed by a concurrent Set between the lookup and
            // this call is kept.
            _ = GetStateTableEnumerator ().Remove (new KeyValuePair<MutableStateCompositeKey, State> (key, state));
            #endregion

            value = null;
            return false;
         }

         // Scans are only triggered by successful lookups, so a cache that is written but never
         // read keeps its expired records until they are looked up or invalidated.
         CheckPossiblyTriggerExpirationScanning ();

         value = state.DataStored;
         return true;
      }


      /// <summary>
      /// Start the purging of expired records in the background, if the last purging was requested longer ago than the
      /// expiration scan frequency
      /// </summary>
      private void CheckPossiblyTriggerExpirationScanning () {
         var localNow = DateTime.UtcNow;

         // The check and the update of the timestamp are not atomic, so two lookups racing here
         // can each start a purge. Example: with a 30 minute frequency and the last request at
         // 10:00, the first lookup after 10:30 starts a scan.
         if (ExpirationScanFrequency < localNow - lastExpirationScanningWasRequestedUTC) {

            // when the previous expiration scanning was requested

            lastExpirationScanningWasRequestedUTC = localNow;

            // purge expired records in a fire-and-forget fashion
            _ = Task.Factory.StartNew (PurgeExpiredRecords, this, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
         }
      }


      /// <summary>
      /// Enumerate through all cached records, delete the expired ones 
      /// </summary>
      /// <param name="obj">This object</param>
      private void PurgeExpiredRecords (object obj) {

         var thiz = (MutableStateCache) obj;

         var now = DateTime.UtcNow;

         // Enumerating a ConcurrentDictionary takes no snapshot and never throws on concurrent
         // changes, so entries added or removed during the scan may or may not be seen.
         foreach (var entry in thiz.stateTable) {
            if (entry.Value.ExpirationTime <= now) {
               // The key and the value must both match, so an entry that Set replaced after the
               // enumeration read it survives the purge even though the old copy had expired.
               _ = thiz.GetStateTableEnumerator ().Remove (entry);
            }
         }
      }


      /// <summary>
      /// Forcefully removes the storage record from the table (does not require the the expiration scanning thread to expunge it later)
      /// </summary>
      /// <param name="key">Key to look for the record stored under</param>
      public void Invalidate (MutableStateCompositeKey key) {
         // A missing key is not an error; the call simply does nothing.
         _ = stateTable.TryRemove (key, out var _);
      }


      /// <summary>
      /// Go through all cached data and remove data cached for the given connector, because something in the connector configuration has
      /// changed, but the extent of this configuration changes was not determined.
      /// </summary>
      /// <param name="connectorId">Id of the connector for which all storage records need to be removed</param>
      public void Invalidate (Guid connectorId) {

         foreach (var entry in stateTable) {
            if (entry.Key.ConnectorId == connectorId) {
               // Removing the pair instead of the key keeps a record that was stored again for
               // this connector after the enumeration read the old one.
               _ = GetStateTableEnumerator ().Remove (entry);
            }
         }
      }


      /// <summary>
      /// The value of the storage record for the given key
      /// </summary>
      private readonly struct State {

         /// <summary>
         /// The remembered value of the mutable element state
         /// </summary>
         public readonly MutableState DataStored;


         public readonly DateTime ExpirationTime;


         /// <summary>
         /// Create a record to store
         /// </summary>
         /// <param name="mutableState">The value of the mutable state to store</param>
         /// <param name="expirationTime">The time of the expiration of the record</param>
         public State (MutableState mutableState, DateTime expirationTime) {
            DataStored = mutableState;
            ExpirationTime = expirationTime;
         }
      }
   }
}
