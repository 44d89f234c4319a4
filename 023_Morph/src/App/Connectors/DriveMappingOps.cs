/*
 * Implements the drive-mapping operations of DriveMappingManager as static steps that take the
 * manager as @this, plus small FSharpFunc objects that carry captured values into Ply task
 * pipelines. Map, unmap and undo-removal share one chain. A Guarded method builds a
 * SemaphoreReleaser and runs a body under tryFinally. The Locked method refuses the request unless
 * _mappingInitState is Ready. A body object then finds the drive in _networkDrivesList, changes
 * its NetworkDriveState and settings.MappedDriveSettings, and calls UpdateSettings. Start-up
 * loading and config removal instead take a snapshot while the semaphore is held, release it, and
 * then iterate over an enumerator with whileLoop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Ply;
using DriveMappingManager = Morph.Server.FSLogic.DriveMapping.DriveMappingManager;
using SemaphoreReleaser = Morph.Server.FSLogic.DriveMapping.SemaphoreReleaser;
using DriveMapException = Morph.Server.FSLogic.DriveMapping.DriveMapException;
using DriveAlreadyMappedException = Morph.Server.FSLogic.DriveMapping.DriveAlreadyMappedException;

namespace App.Connectors
{
    internal static partial class DriveMappingOps
    {
        /// <summary>
        /// Builds the identity record for a configured drive. The letter goes through
        /// normalizeDriveLetter so that later ordinal comparisons against other normalized letters
        /// match. Each call draws a fresh Guid, so two calls for the same config give two distinct
        /// ids.
        /// </summary>
        internal static NetworkDriveInfo CreateNetworkDriveInfo(DriveMappingManager @this, MappedDriveConfig driveSetting) {
            return new NetworkDriveInfo(@this.normalizeDriveLetter(driveSetting.Drive), driveSetting.ResourceUnc, Guid.NewGuid());
        }

        /// <summary>
        /// Runs the per-item loop over memorized drives. whileLoop asks MemorizedDriveMoveNext
        /// before each pass and MemorizedDriveBody reads Current afterwards, so
        /// ProcessMemorizedDrive handles one memorized drive per pass, in enumeration order.
        /// </summary>
        internal static Ply.Ply<Unit> MemorizedDrivesLoop(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, IEnumerator<MemorizedMappedDrive> enumerator) {
            return Ply.TplPrimitives.whileLoop(new MemorizedDriveMoveNext(enumerator), new MemorizedDriveBody(@this, cancellationToken, enumerator));
        }

        /// <summary>
        /// Turns the Result of a mapping attempt into a tracked drive without throwing. Error keeps
        /// the config in a MapFailed state whose message is prefixed with 'Failed to map this
        /// drive. ', and Ok gives a Mapped state. Both branches return an already completed Ply
        /// with reachability Unknown and a new Guid from CreateNetworkDriveInfo.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> MapDriveResult(DriveMappingManager @this, MappedDriveConfig driveSetting, FSharpResult<Unit, string> mapResult) {
            if (mapResult.IsError)
              {string error = mapResult.ErrorValue;
                MappingError mappingError = new MappingError("Failed to map this drive. " + error);
                return new Ply.Ply<NetworkDrive>(new NetworkDrive(CreateNetworkDriveInfo(@this, driveSetting), NetworkDriveState.NewMapFailed(mappingError, driveSetting), DriveReachability.Unknown));}
            return new Ply.Ply<NetworkDrive>(new NetworkDrive(CreateNetworkDriveInfo(@this, driveSetting), NetworkDriveState.NewMapped(driveSetting), DriveReachability.Unknown));
        }

        /// <summary>
        /// Final start-up step. MappedDrivesInitializer registers the drives, sets Ready and logs.
        /// SemaphoreRelease sits in the finally slot, so _semaphore is released even if adding a
        /// drive or logging throws.
        /// </summary>
        internal static Ply.Ply<Unit> ClearMappedDrives(DriveMappingManager @this, NetworkDrive[] mappedDrives, Unit unitVar) {
            return Ply.TplPrimitives.tryFinally<Unit>(new MappedDrivesInitializer(@this, mappedDrives), new SemaphoreRelease(@this));
        }

        /// <summary>
        /// Start-up entry for loading drives. The finally releases _semaphore as soon as the init
        /// state is set and the inputs are read. The removal loop and MappedDrivesLoader that
        /// follow therefore run after that release.
        /// </summary>
        internal static Ply.Ply<Unit> LoadMappedDrives(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, Unit unitVar) {
            FSharpOption<FSharpList<MemorizedMappedDrive>> memorizedDrives;
            MappedDriveConfig[] driveSettings;
            // Marks init as InProgress with the current UTC time before reading. While this state
            // holds, the Locked map, unmap and undo steps throw 'Mapping drives is busy, try again
            // later'.
            try
              {@this._mappingInitState = MappingInitState.NewInProgress(DateTime.UtcNow);
                memorizedDrives = @this.tryGetMemorizedDriveStates();
                // Copies the configured drives into a new array, so the later loader works on a
                // fixed set even if MappedDriveSettings changes while it awaits.
                driveSettings = ArrayModule.OfSeq<MappedDriveConfig>(@this.settings.MappedDriveSettings);}
            finally
              {@this._semaphore.Release();}
            Ply.Ply<Unit> removalCandidates;
            // tryGetMemorizedDriveStates gives None when nothing is remembered; in that case the
            // removal part is the empty zero step.
            if (memorizedDrives != null)
              {IEnumerable<MemorizedMappedDrive> candidates = ListModule.Filter<MemorizedMappedDrive>(RemovalCandidateFilter.Instance, memorizedDrives.Value);
                IEnumerator<MemorizedMappedDrive> enumerator = candidates.GetEnumerator();
                removalCandidates = Ply.TplPrimitives.tryFinally<Unit>(new MemorizedDriveLoopBody(@this, cancellationToken, enumerator), new MemorizedDriveDisposer(enumerator));}
            else
              {removalCandidates = Ply.TplPrimitives.zero;}
            // combine runs the removal part to completion first and only then MappedDrivesLoader,
            // which also receives the config array and the memorized list read above.
            return Ply.TplPrimitives.combine<Unit>(removalCandidates, new MappedDrivesLoader(@this, cancellationToken, driveSettings, memorizedDrives));
        }

        /// <summary>
        /// Reconciles the tracked drive list with the drives the system reports now. All of the
        /// work is synchronous, and the result is the completed zero step.
        /// </summary>
        internal static Ply.Ply<Unit> SyncSystemDrives(DriveMappingManager @this, List<SystemMappedNetworkDrive> systemMappedDrives) {
            // System letters are normalized here; tracked letters come from Info.Drive, as stored,
            // of drives whose state IsMappedByAnyOrigin.
            FSharpSet<string> systemDrivesSet = new FSharpSet<string>(SeqModule.Map<SystemMappedNetworkDrive, string>(new SystemDriveNormalizer(@this), systemMappedDrives));
            FSharpSet<string> inMemoryMappedDrivesSet = new FSharpSet<string>(SeqModule.Map<NetworkDrive, string>(NetworkDriveUncSelector.Instance, SeqModule.Filter<NetworkDrive>(MappedByAnyOriginFilter.Instance, @this._networkDrivesList)));
            // Letters tracked as mapped that the system no longer reports. Example: tracked {Y, Z}
            // and system {Z, W} give a disappeared set of {Y}.
            FSharpSet<string> disappearedDrivesSet = inMemoryMappedDrivesSet - systemDrivesSet;
            // Every tracked drive on a disappeared letter passes through UnavailableDriveMarker. A
            // Mapped one is switched in place to MapFailed 'Mapping unavailable' and kept.
            // MappedExternally and RemovalCandidate ones are returned and then removed below, and
            // other states are left alone. In the example, a Mapped Y becomes failed and an
            // external Y is dropped.
            FSharpList<NetworkDrive> drivesToRemove = ListModule.Choose<NetworkDrive, NetworkDrive>(UnavailableDriveMarker.Instance, ListModule.Filter<NetworkDrive>(new DisappearedDrivesFilter(disappearedDrivesSet), @this._networkDrivesList));
            SeqModule.Iterate<NetworkDrive>(new NetworkDriveRemover(@this), drivesToRemove);
            // System drives whose letter was not in the tracked-mapped set are registered as
            // externally mapped. In the example W is added and Z, already tracked, is left alone.
            // The filter uses the set computed before the marking and removal above.
            SeqModule.Iterate<SystemMappedNetworkDrive>(new ExternalDriveAdder(@this), SeqModule.Filter<SystemMappedNetworkDrive>(new UnmappedSystemDriveFilter(@this, inMemoryMappedDrivesSet), systemMappedDrives));
            return Ply.TplPrimitives.zero;
        }

        /// <summary>
        /// Runs RefreshDrivesLocked under tryFinally with a releaser built over _semaphore. The
        /// releaser goes to SemaphoreGuardDisposer in the finally slot, so that step runs whether
        /// the refresh completes or throws.
        /// </summary>
        internal static Ply.Ply<Unit> AcquireSemaphoreGuard(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, Unit unitVar) {
            SemaphoreReleaser releaser = new SemaphoreReleaser(@this._semaphore);
            return Ply.TplPrimitives.tryFinally<Unit>(new SemaphoreGuardBody(@this, cancellationToken, releaser), new SemaphoreGuardDisposer(releaser));
        }

        /// <summary>
        /// Narrows the candidate letters by removing the normalized name of each present drive.
        /// LinkedList.Remove drops only the first equal entry and ignores absent ones. The caller's
        /// list is changed in place and then copied into the returned array. Example: candidates D,
        /// E and F with drives C and E present leave D and F, provided the candidates use the same
        /// normalized form.
        /// </summary>
        internal static Ply.Ply<string[]> GetAllowedDrives(DriveMappingManager @this, LinkedList<string> allowedDrives, DriveInfoItem[] drives) {
            SeqModule.Iterate<DriveInfoItem>(new AllowedDrivesRemover(@this, allowedDrives), drives);
            return new Ply.Ply<string[]>(SeqModule.ToArray<string>(allowedDrives));
        }

        /// <summary>
        /// Strict form of the mapping result check: an Error throws DriveMapException instead of
        /// producing a MapFailed drive as MapDriveResult does.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> ValidateMapDrive(DriveMappingManager @this, MapDriveRequest request, string driveNormalized, FSharpOption<NetworkDrive> failedToMapDrive, MappedDriveConfig driveSetting, FSharpResult<Unit, string> mapResult) {
            if (mapResult.IsError)
              {throw new DriveMapException("Failed to map this drive. " + mapResult.ErrorValue);}
            // When an earlier failed attempt for this letter exists, its old config is taken out
            // of MappedDriveSettings before MapDriveCompletion adds the new one, so the settings
            // do not hold both. An earlier entry in any other state keeps its config here.
            if (failedToMapDrive != null && failedToMapDrive.Value.State.IsMapFailed)
              {NetworkDriveState.MapFailed failedState = (NetworkDriveState.MapFailed)failedToMapDrive.Value.State;
                @this.settings.MappedDriveSettings.Remove(failedState._config);}
            // The continuation adds the config, saves settings, and either replaces the failed
            // entry or adds a new drive.
            return Ply.TplPrimitives.combine<NetworkDrive>(Ply.TplPrimitives.zero, new MapDriveCompletion(@this, request, driveNormalized, failedToMapDrive, driveSetting));
        }

        /// <summary>
        /// Any init state other than Ready, such as InProgress during start-up loading, makes the
        /// request fail at once with a plain Exception instead of waiting.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> MapDriveLocked(DriveMappingManager @this, MapDriveRequest request, System.Threading.CancellationToken cancellationToken, string driveNormalized, SemaphoreReleaser releaser) {
            if (!@this._mappingInitState.Equals(MappingInitState.Ready, LanguagePrimitives.GenericEqualityComparer))
              {throw new Exception("Mapping drives is busy, try again later");}
            // Passes the request on to AlreadyMappedCheck, which rejects a letter that is already
            // Mapped or pending removal.
            return Ply.TplPrimitives.combine<NetworkDrive>(Ply.TplPrimitives.zero, new AlreadyMappedCheck(@this, request, cancellationToken, driveNormalized));
        }

        /// <summary>
        /// Entry for mapping a drive whose letter is already normalized. It builds a releaser over
        /// _semaphore and runs MapDriveBody under tryFinally, with MapDriveDisposer holding the
        /// releaser as the finally part.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> MapDriveGuarded(DriveMappingManager @this, MapDriveRequest request, System.Threading.CancellationToken cancellationToken, string driveNormalized, Unit unitVar) {
            SemaphoreReleaser releaser = new SemaphoreReleaser(@this._semaphore);
            return Ply.TplPrimitives.tryFinally<NetworkDrive>(new MapDriveBody(@this, request, cancellationToken, driveNormalized, releaser), new MapDriveDisposer(releaser));
        }

        /// <summary>
        /// Same busy check as MapDriveLocked, then hands the request to UnmapDriveLookup, which
        /// finds the drive by Guid.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> UnmapDriveLocked(DriveMappingManager @this, UnMapDriveRequest request, SemaphoreReleaser releaser) {
            if (!@this._mappingInitState.Equals(MappingInitState.Ready, LanguagePrimitives.GenericEqualityComparer))
              {throw new Exception("Mapping drives is busy, try again later");}
            return Ply.TplPrimitives.combine<NetworkDrive>(Ply.TplPrimitives.zero, new UnmapDriveLookup(@this, request));
        }

        /// <summary>
        /// Unmap entry shaped like MapDriveGuarded: lookup and state change run inside tryFinally,
        /// whose finally part, UnmapGuardDisposer, holds the releaser.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> UnmapDriveGuarded(DriveMappingManager @this, UnMapDriveRequest request, Unit unitVar) {
            SemaphoreReleaser releaser = new SemaphoreReleaser(@this._semaphore);
            return Ply.TplPrimitives.tryFinally<NetworkDrive>(new UnmapDriveGuardBody(@this, request, releaser), new UnmapGuardDisposer(releaser));
        }

        /// <summary>
        /// Logs the outcome of removing one config at error or debug level, using the config's
        /// drive letter as written. An Error result is only logged, never thrown.
        /// </summary>
        internal static Ply.Ply<Unit> LogRemovalResult(DriveMappingManager @this, MappedDriveConfig config, FSharpResult<Unit, string> result) {
            if (result.IsError)
              {@this.logError.Invoke("removing " + config.Drive + " failed");}
            else
              {@this.logDebug.Invoke("removing " + config.Drive + " is OK");}
            return Ply.TplPrimitives.zero;
        }

        /// <summary>
        /// Iterates the snapshot of removal-candidate configs. ConfigLoopBody reads Current and
        /// calls RemoveDriveConfig once per config, in list order.
        /// </summary>
        internal static Ply.Ply<Unit> RemoveConfigsLoop(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, IEnumerator<MappedDriveConfig> enumerator) {
            return Ply.TplPrimitives.whileLoop(new ConfigEnumeratorMoveNext(enumerator), new ConfigLoopBody(@this, cancellationToken, enumerator));
        }

        /// <summary>
        /// Collects the configs of drives in RemovalCandidate state, then releases _semaphore in
        /// the finally before any removal runs. Other operations can therefore take the semaphore
        /// while the removals are awaited.
        /// </summary>
        internal static Ply.Ply<Unit> RemoveConfigsInit(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, Unit unitVar) {
            FSharpList<MappedDriveConfig> removalCandidates;
            // _networkDrivesList is an immutable F# list, so the chosen configs form a fixed
            // snapshot that later add or remove calls cannot change under the loop.
            try
              {removalCandidates = ListModule.Choose<NetworkDrive, MappedDriveConfig>(RemovalCandidateConfigSelector.Instance, @this._networkDrivesList);}
            finally
              {@this._semaphore.Release();}
            IEnumerable<MappedDriveConfig> configs = removalCandidates;
            IEnumerator<MappedDriveConfig> enumerator = configs.GetEnumerator();
            // The enumerator is also held by ConfigLoopDisposer in the finally slot, so that step
            // runs whether the loop finishes or throws.
            return Ply.TplPrimitives.tryFinally<Unit>(new ConfigLoopGuard(@this, cancellationToken, enumerator), new ConfigLoopDisposer(enumerator));
        }

        /// <summary>
        /// Busy check for undo: UndoRemovalBody runs only in the Ready state, and any other state
        /// throws a plain Exception.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> UndoRemovalLocked(DriveMappingManager @this, UndoDriveRemovalRequest request, SemaphoreReleaser releaser) {
            if (!@this._mappingInitState.Equals(MappingInitState.Ready, LanguagePrimitives.GenericEqualityComparer))
              {throw new Exception("Mapping drives is busy, try again later");}
            return Ply.TplPrimitives.combine<NetworkDrive>(Ply.TplPrimitives.zero, new UndoRemovalBody(@this, request));
        }

        /// <summary>
        /// Undo-removal entry. It builds a releaser over _semaphore and runs UndoRemovalGuardBody
        /// under tryFinally, with UndoRemovalDisposer as the finally part.
        /// </summary>
        internal static Ply.Ply<NetworkDrive> UndoRemovalGuarded(DriveMappingManager @this, UndoDriveRemovalRequest request, Unit unitVar) {
            SemaphoreReleaser releaser = new SemaphoreReleaser(@this._semaphore);
            return Ply.TplPrimitives.tryFinally<NetworkDrive>(new UndoRemovalGuardBody(@this, request, releaser), new UndoRemovalDisposer(releaser));
        }

        /// <summary>
        /// Adapts IServerLogger.LogException to a two-argument F# function of exception and
        /// message. The null return is the F# unit value.
        /// </summary>
        [System.Serializable]
        internal sealed class ExceptionLogAdapter : OptimizedClosures.FSharpFunc<System.Exception, string, Unit> {
            /// <summary>
            /// Logger that receives every exception-and-message call.
            /// </summary>
            public Morph.Server.FSLogic.Interfaces.IServerLogger serverLogger;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ExceptionLogAdapter(Morph.Server.FSLogic.Interfaces.IServerLogger serverLogger) {
                this.serverLogger = serverLogger;
            }
            public override Unit Invoke(System.Exception ex, string text) { 
                serverLogger.LogException(ex,text);
                return null;
            }
        }
        /// <summary>
        /// Single-argument logger bound to one LogLevel. Each call forwards the text to
        /// IServerLogger.Log at that level and returns unit as null.
        /// </summary>
        [System.Serializable]
        internal sealed class LevelLogAdapter : FSharpFunc<string, Unit> {
            public Morph.Server.FSLogic.Interfaces.IServerLogger serverLogger;
            /// <summary>
            /// Level applied to every message passed through this adapter.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public Morph.Scheduler.LogLevel logLevel;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal LevelLogAdapter(Morph.Server.FSLogic.Interfaces.IServerLogger serverLogger, Morph.Scheduler.LogLevel logLevel) {
                this.serverLogger = serverLogger;
                this.logLevel = logLevel;
            }
            public override Unit Invoke(string text) { 
                serverLogger.Log(logLevel,text);
                return null;
            }
        }
        /// <summary>
        /// Behaves the same as LevelLogAdapter: forwards each text to IServerLogger.Log at the
        /// captured level.
        /// </summary>
        [System.Serializable]
        internal sealed class TextLogAdapter : FSharpFunc<string, Unit> {
            public Morph.Server.FSLogic.Interfaces.IServerLogger serverLogger;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public Morph.Scheduler.LogLevel logLevel;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TextLogAdapter(Morph.Server.FSLogic.Interfaces.IServerLogger serverLogger, Morph.Scheduler.LogLevel logLevel) {
                this.serverLogger = serverLogger;
                this.logLevel = logLevel;
            }
            public override Unit Invoke(string text) { 
                serverLogger.Log(logLevel,text);
                return null;
            }
        }
        /// <summary>
        /// Predicate used by LoadMappedDrives to keep memorized drives whose remembered state is
        /// RemovalCandidate, compared with F# structural equality. One shared Instance serves all
        /// calls.
        /// </summary>
        [System.Serializable]
        internal sealed class RemovalCandidateFilter : FSharpFunc<MemorizedMappedDrive, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RemovalCandidateFilter() {
            }
            public override bool Invoke(MemorizedMappedDrive x) { 
                return x.State.Equals(MemorizedDriveState.RemovalCandidate, LanguagePrimitives.GenericEqualityComparer);
            }
            internal static readonly RemovalCandidateFilter Instance = new RemovalCandidateFilter();
        }
        [System.Serializable]
        internal sealed partial class TaskAwaiterStep : FSharpFunc<Unit, Ply.Ply<Unit>> {
            /// <summary>
            /// Carries the awaiter of a pending task whose result is the Ok or Error outcome of a
            /// mapping attempt.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public System.Runtime.CompilerServices.TaskAwaiter<FSharpResult<Unit, string>> awaiter;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal TaskAwaiterStep(System.Runtime.CompilerServices.TaskAwaiter<FSharpResult<Unit, string>> awaiter) {
                this.awaiter = awaiter;
            }
        }
        /// <summary>
        /// Loop condition for MemorizedDrivesLoop. Each call advances the shared enumerator, and
        /// false ends the loop.
        /// </summary>
        [System.Serializable]
        internal sealed class MemorizedDriveMoveNext : FSharpFunc<Unit, bool> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MemorizedMappedDrive> enumerator;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MemorizedDriveMoveNext(IEnumerator<MemorizedMappedDrive> enumerator) {
                this.enumerator = enumerator;
            }
            public override bool Invoke(Unit unitVar) { 
                return enumerator.MoveNext();
            }
        }
        [System.Serializable]
        internal sealed partial class MemorizedDriveBody : FSharpFunc<Unit, Ply.Ply<Unit>> {
            /// <summary>
            /// Loop body state; the enumerator is the same instance that MemorizedDriveMoveNext
            /// advances.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public DriveMappingManager @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public System.Threading.CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MemorizedMappedDrive> enumerator;
            /// <summary>
            /// Reads Current only after MemorizedDriveMoveNext has returned true, and passes that
            /// one memorized drive to ProcessMemorizedDrive.
            /// </summary>
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                return DriveMappingOps.ProcessMemorizedDrive(this.@this, cancellationToken, this.enumerator.Current);
            }
        }
        [System.Serializable]
        internal sealed partial class MemorizedDriveLoopBody : FSharpFunc<Unit, Ply.Ply<Unit>> {
            /// <summary>
            /// Try part of the removal step in LoadMappedDrives: starts the while loop over the
            /// enumerator, which MemorizedDriveDisposer also holds for the finally part.
            /// </summary>
            public DriveMappingManager @this;
            public System.Threading.CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MemorizedMappedDrive> disposable;
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                return DriveMappingOps.MemorizedDrivesLoop(this.@this, cancellationToken, disposable);
            }
        }
        [System.Serializable]
        internal sealed partial class MemorizedDriveDisposer : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part paired with MemorizedDriveLoopBody; it holds the same enumerator
            /// instance.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MemorizedMappedDrive> disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MemorizedDriveDisposer(IEnumerator<MemorizedMappedDrive> disposable) {
                this.disposable = disposable;
            }
        }
        /// <summary>
        /// Pass-through over the one-argument function left after a two-string format has taken its
        /// first string. Invoke supplies the second string and returns the finished text.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedStringFunction : FSharpFunc<string, string> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, string> innerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedStringFunction(FSharpFunc<string, string> innerFunction) {
                this.innerFunction = innerFunction;
            }
            public override string Invoke(string text) { 
                return this.innerFunction.Invoke(text);
            }
        }
        /// <summary>
        /// Applies the curried format to the first string and wraps the remaining function, so
        /// InvokeFast can feed the two strings in turn.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedStringFactory : FSharpFunc<string, FSharpFunc<string, string>> {
            /// <summary>
            /// Curried two-string format produced by PrintFormatToStringThen.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> outerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedStringFactory(FSharpFunc<string, FSharpFunc<string, string>> outerFunction) {
                this.outerFunction = outerFunction;
            }
            public override FSharpFunc<string, string> Invoke(string text) { 
                FSharpFunc<string,string> innerFunction = this.outerFunction.Invoke(text);
                return new ComposedStringFunction(innerFunction);
            }
        }
        /// <summary>
        /// Pass-through half of the pair used by SystemDriveFormatter; it forwards the second
        /// string to the partly applied format.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedStringInvoker : FSharpFunc<string, string> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, string> innerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedStringInvoker(FSharpFunc<string, string> innerFunction) {
                this.innerFunction = innerFunction;
            }
            public override string Invoke(string text) { 
                return this.innerFunction.Invoke(text);
            }
        }
        /// <summary>
        /// Binding half of the same pair: applies the first string and wraps the rest in
        /// ComposedStringInvoker.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedStringBinder : FSharpFunc<string, FSharpFunc<string, string>> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> outerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedStringBinder(FSharpFunc<string, FSharpFunc<string, string>> outerFunction) {
                this.outerFunction = outerFunction;
            }
            public override FSharpFunc<string, string> Invoke(string text) { 
                FSharpFunc<string,string> innerFunction = this.outerFunction.Invoke(text);
                return new ComposedStringInvoker(innerFunction);
            }
        }
        /// <summary>
        /// Renders a system drive as its Drive and ResourceUnc joined by one space, through the '%s
        /// %s' format fed by ComposedStringBinder.
        /// </summary>
        [System.Serializable]
        internal sealed class SystemDriveFormatter : FSharpFunc<SystemMappedNetworkDrive, string> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SystemDriveFormatter() {
            }
            public override string Invoke(SystemMappedNetworkDrive x) { 
                return FSharpFunc<string,string>.InvokeFast<string>(
                new ComposedStringBinder(PrintfModule.PrintFormatToStringThen<FSharpFunc<string,FSharpFunc<string,string>>>(new PrintfFormat<FSharpFunc<string,FSharpFunc<string,string>>,Unit,string,string,System.Tuple<string,string>>("%s %s"))),x.Drive,x.ResourceUnc);
            }
            internal static readonly SystemDriveFormatter Instance = new SystemDriveFormatter();
        }
        /// <summary>
        /// Predicate for memorized drives remembered as Mapped, compared with structural equality
        /// against MemorizedDriveState.Mapped.
        /// </summary>
        [System.Serializable]
        internal sealed class MappedDriveFilter : FSharpFunc<MemorizedMappedDrive, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MappedDriveFilter() {
            }
            public override bool Invoke(MemorizedMappedDrive x) { 
                return x.State.Equals(MemorizedDriveState.Mapped, LanguagePrimitives.GenericEqualityComparer);
            }
            internal static readonly MappedDriveFilter Instance = new MappedDriveFilter();
        }
        [System.Serializable]
        internal sealed partial class SystemMappedDriveMatcher : FSharpFunc<MemorizedMappedDrive, bool> {
            /// <summary>
            /// Matches a memorized drive to a system drive. The system letter is normalized and
            /// compared ordinally, with case, against the memorized letter as stored. Only on a
            /// letter match are the UNC paths compared, ignoring case.
            /// </summary>
            public DriveMappingManager @this;
            public SystemMappedNetworkDrive systemMapped;
            public override bool Invoke(MemorizedMappedDrive m) { 
                if (string.Equals(m.Drive, this.@this.normalizeDriveLetter(systemMapped.Drive))) 
                  {return string.Equals(m.ResourceUnc, systemMapped.ResourceUnc, System.StringComparison.OrdinalIgnoreCase);} 
                else
                  {return false;}
            }
        }
        [System.Serializable]
        internal sealed partial class MappedDriveConfigMatcher : FSharpFunc<MappedDriveConfig, bool> {
            /// <summary>
            /// Same two-part test as SystemMappedDriveMatcher, applied to a configured drive: a
            /// config matches only when both its letter and its UNC agree with the system mapping.
            /// </summary>
            public DriveMappingManager @this;
            public SystemMappedNetworkDrive systemMapped;
            public override bool Invoke(MappedDriveConfig m) { 
                if (string.Equals(m.Drive, this.@this.normalizeDriveLetter(systemMapped.Drive))) 
                  {return string.Equals(m.ResourceUnc, systemMapped.ResourceUnc, System.StringComparison.OrdinalIgnoreCase);} 
                else
                  {return false;}
            }
        }
        /// <summary>
        /// Pass-through half of the pair that fills the two %s of the found-previously-mapped
        /// message.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedTextInvoker : FSharpFunc<string, string> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, string> innerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedTextInvoker(FSharpFunc<string, string> innerFunction) {
                this.innerFunction = innerFunction;
            }
            public override string Invoke(string text) { 
                return this.innerFunction.Invoke(text);
            }
        }
        /// <summary>
        /// Binding half of that pair: applies the drive letter and wraps the remaining function.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedTextFactory : FSharpFunc<string, FSharpFunc<string, string>> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> outerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedTextFactory(FSharpFunc<string, FSharpFunc<string, string>> outerFunction) {
                this.outerFunction = outerFunction;
            }
            public override FSharpFunc<string, string> Invoke(string text) { 
                FSharpFunc<string,string> innerFunction = this.outerFunction.Invoke(text);
                return new ComposedTextInvoker(innerFunction);
            }
        }
        [System.Serializable]
        internal sealed partial class AlreadyMappedDriveHandler : FSharpFunc<SystemMappedNetworkDrive, Unit> {
            /// <summary>
            /// Applied to each drive the system reports during start-up, with the memorized list
            /// and the config array captured.
            /// </summary>
            public DriveMappingManager @this;
            public MappedDriveConfig[] driveSettings;
            public FSharpList<MemorizedMappedDrive> memorizedMappedDrives;
            /// <summary>
            /// A system drive is adopted as this manager's own Mapped drive only when it matches
            /// both a memorized entry and a current config on letter and UNC. A match on just one
            /// of them, or on neither, registers it as externally mapped. The adopted entry takes
            /// the config's values and a fresh Guid.
            /// </summary>
            public override Unit Invoke(SystemMappedNetworkDrive systemMapped) { 
                FSharpOption<MemorizedMappedDrive> mapping = SeqModule.TryFind<MemorizedMappedDrive> (new SystemMappedDriveMatcher(this.@this, systemMapped), this.memorizedMappedDrives);
                FSharpOption<MappedDriveConfig> settings = SeqModule.TryFind<MappedDriveConfig> (new MappedDriveConfigMatcher(this.@this, systemMapped), this.driveSettings);
                if (((mapping!=null)&&(settings!=null)))
                  {MappedDriveConfig driveSetting = settings.Value;
                    NetworkDriveInfo driveInfo = DriveMappingOps.CreateNetworkDriveInfo(this.@this, driveSetting);
                    this.@this.addDrive(new NetworkDrive(driveInfo,NetworkDriveState.NewMapped(driveSetting),DriveReachability.Unknown));
                    FSharpFunc<string,Unit> logDebug = this.@this.logDebug;
                    FSharpFunc<string,FSharpFunc<string,string>> format;
                    format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,FSharpFunc<string,string>>>(new PrintfFormat<FSharpFunc<string,FSharpFunc<string,string>>,Unit,string,string,System.Tuple<string,string>>("found previously mapped drive %s for \'%s\'"));
                    // Logs the config's letter and the manager's name; the unit that logDebug
                    // returns becomes the result.
                    return logDebug.Invoke(FSharpFunc<string,string>.InvokeFast<string>(new ComposedTextFactory(format),driveSetting.Drive,this.@this.name));}
                else
                  {this.@this.addExternallyMappedDrive(systemMapped);
                    return null;}
            }
        }
        [System.Serializable]
        internal sealed partial class ExternalDriveHandler : FSharpFunc<SystemMappedNetworkDrive, Unit> {
            /// <summary>
            /// Registers every system drive it is given as externally mapped, with no comparison
            /// against configs or memory.
            /// </summary>
            public DriveMappingManager @this;
            public override Unit Invoke(SystemMappedNetworkDrive systemMappedDrive) { 
                this.@this.addExternallyMappedDrive(systemMappedDrive);
                return null;
            }
        }
        [System.Serializable]
        internal sealed partial class NetworkDriveConfigMatcher : FSharpFunc<NetworkDrive, bool> {
            public DriveMappingManager @this;
            public MappedDriveConfig driveSetting;
            /// <summary>
            /// Matches tracked drives by letter only: the stored letter against the normalized
            /// config letter, ignoring state and UNC.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return string.Equals(x.Info.Drive, this.@this.normalizeDriveLetter(driveSetting.Drive));
            }
        }
        [System.Serializable]
        internal sealed partial class MappedDriveConfigResolver : FSharpFunc<MappedDriveConfig, FSharpOption<MappedDriveConfig>> {
            public DriveMappingManager @this;
            /// <summary>
            /// Decides whether a configured drive still needs mapping: None means skip and Some
            /// passes the config on.
            /// </summary>
            public override FSharpOption<MappedDriveConfig> Invoke(MappedDriveConfig driveSetting) { 
                FSharpOption<NetworkDrive> externalDrive;
                FSharpList<NetworkDrive> networkDrives = this.@this._networkDrivesList;
                externalDrive = SeqModule.TryFind<NetworkDrive> (new NetworkDriveConfigMatcher(this.@this, driveSetting), networkDrives);
                // The first tracked drive on the letter decides. If there is none, the config is
                // returned to be mapped. If the letter is held in any state other than
                // MappedExternally, for example a drive adopted as Mapped at start-up, the config
                // is skipped.
                if ((externalDrive!=null))
                  {NetworkDrive existingDrive = externalDrive.Value;
                    // The letter is held by a drive mapped outside this manager. A MapFailed entry
                    // carrying the config is added next to the external entry, so the config stays
                    // listed with its error, and nothing is mapped.
                    if ((existingDrive.State.Tag==NetworkDriveState.Tags.MappedExternally))
                      {NetworkDriveInfo driveInfo = DriveMappingOps.CreateNetworkDriveInfo(this.@this, driveSetting);
                        this.@this.addDrive(new NetworkDrive(driveInfo,NetworkDriveState.NewMapFailed(new MappingError("Failed to map this drive. Already mapped by external application"),driveSetting),DriveReachability.Unknown));
                        return null;}
                    else
                      {return null;}}
                else
                  {return FSharpOption<MappedDriveConfig>.Some(driveSetting);}
            }
        }
        [System.Serializable]
        internal sealed partial class NetworkDriveAdder : FSharpFunc<NetworkDrive, Unit> {
            public DriveMappingManager @this;
            /// <summary>
            /// Adds each drive through addDrive; MappedDrivesInitializer uses it on the drive
            /// array.
            /// </summary>
            public override Unit Invoke(NetworkDrive x) { 
                this.@this.addDrive(x);
                return null;
            }
        }
        [System.Serializable]
        internal sealed partial class MappedDrivesInitializer : FSharpFunc<Unit, Ply.Ply<Unit>> {
            public DriveMappingManager @this;
            public NetworkDrive[] mappedDrives;
            /// <summary>
            /// Runs while the semaphore is still held. It adds every drive, sets Ready and logs,
            /// and only afterwards does the finally part release the semaphore, so Ready is set
            /// only once the drives are in the list.
            /// </summary>
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                SeqModule.Iterate<NetworkDrive> (new NetworkDriveAdder(this.@this), this.mappedDrives);
                this.@this._mappingInitState = MappingInitState.Ready;
                FSharpFunc<string,Unit> logDebug = this.@this.logDebug;
                FSharpFunc<string,string> format;
                format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("pre init:network drives mapping process completed for \'%s\'"));
                logDebug.Invoke(format.Invoke(this.@this.name));
                return Ply.TplPrimitives.zero;
            }
        }
        [System.Serializable]
        internal sealed partial class SemaphoreRelease : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part of ClearMappedDrives: releases _semaphore once per call.
            /// </summary>
            public DriveMappingManager @this;
            public override Unit Invoke(Unit unitVar) { 
                this.@this._semaphore.Release();
                return null;
            }
        }
        [System.Serializable]
        internal sealed partial class InitFailureHandler : FSharpFunc<System.Exception, Ply.Ply<Unit>> {
            /// <summary>
            /// Recovery for a failed start-up mapping. It logs the exception with the manager's
            /// name and still sets Ready. Without this, _mappingInitState would stay non-Ready and
            /// every later map, unmap or undo request would be refused as busy.
            /// </summary>
            public DriveMappingManager @this;
            public override Ply.Ply<Unit> Invoke(System.Exception ex) { 
                FSharpFunc<string,string> format;
                format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("pre init:unable to map network drives for \'%s\'"));
                FSharpFunc<System.Exception,string>.InvokeFast<Unit>(this.@this.logException,ex,format.Invoke(this.@this.name));
                this.@this._mappingInitState = MappingInitState.Ready;
                return Ply.TplPrimitives.zero;
            }
        }
        [System.Serializable]
        internal sealed partial class MappingInitAttempt : FSharpFunc<Unit, Ply.Ply<Unit>> {
            public DriveMappingManager @this;
            public System.Threading.CancellationToken cancellationToken;
            /// <summary>
            /// Runs MappingInitBody and sends any exception it raises to InitFailureHandler, which
            /// returns the completed zero step, so the start-up pipeline itself does not fault.
            /// </summary>
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                return Ply.TplPrimitives.tryWith<Unit> (new MappingInitBody(this.@this, cancellationToken), new InitFailureHandler(this.@this));
            }
        }
        [System.Serializable]
        internal sealed partial class SystemDriveNormalizer : FSharpFunc<SystemMappedNetworkDrive, string> {
            public DriveMappingManager @this;
            /// <summary>
            /// Maps a system drive to its normalized letter, used to build the system letter set in
            /// SyncSystemDrives.
            /// </summary>
            public override string Invoke(SystemMappedNetworkDrive x) { 
                return this.@this.normalizeDriveLetter(x.Drive);
            }
        }
        [System.Serializable]
        internal sealed class NetworkDriveUncSelector : FSharpFunc<NetworkDrive, string> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NetworkDriveUncSelector() {
            }
            /// <summary>
            /// Returns Info.Drive, the stored drive letter, not the resource path.
            /// </summary>
            public override string Invoke(NetworkDrive x) { 
                return x.Info.Drive;
            }
            internal static readonly NetworkDriveUncSelector Instance = new NetworkDriveUncSelector();
        }
        [System.Serializable]
        internal sealed class MappedByAnyOriginFilter : FSharpFunc<NetworkDrive, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MappedByAnyOriginFilter() {
            }
            /// <summary>
            /// Keeps tracked drives whose state reports IsMappedByAnyOrigin; their letters form the
            /// in-memory set in SyncSystemDrives.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return x.State.IsMappedByAnyOrigin;
            }
            internal static readonly MappedByAnyOriginFilter Instance = new MappedByAnyOriginFilter();
        }
        [System.Serializable]
        internal sealed class UnavailableDriveMarker : FSharpFunc<NetworkDrive, FSharpOption<NetworkDrive>> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UnavailableDriveMarker() {
            }
            /// <summary>
            /// Choose callback over drives whose letter has vanished from the system: Some marks a
            /// drive for removal and None keeps it.
            /// </summary>
            public override FSharpOption<NetworkDrive> Invoke(NetworkDrive item) { 
                NetworkDriveState matchValue = item.State;
                switch (matchValue.Tag) {
                    // A drive this manager mapped is kept, but its state is replaced in place with
                    // MapFailed 'Mapping unavailable', which carries the same config.
                    case NetworkDriveState.Tags.Mapped: {
                        MappedDriveConfig config = ((NetworkDriveState.Mapped)matchValue)._config;
                        item.State = NetworkDriveState.NewMapFailed(new MappingError("Mapping unavailable"),config);
                        return null;}
                    // Externally mapped drives are removed once the system no longer lists them.
                    case NetworkDriveState.Tags.MappedExternally: {
                        return FSharpOption<NetworkDrive>.Some(item);}
                    // A drive already pending removal is removed once its letter is gone.
                    case NetworkDriveState.Tags.RemovalCandidate: {
                        return FSharpOption<NetworkDrive>.Some(item);}
                    // Any other state, such as MapFailed, is neither changed nor removed.
                    default: {
                        return null;}
                }
            }
            internal static readonly UnavailableDriveMarker Instance = new UnavailableDriveMarker();
        }
        [System.Serializable]
        internal sealed class DisappearedDrivesFilter : FSharpFunc<NetworkDrive, bool> {
            /// <summary>
            /// Letters that were tracked as mapped but are absent from the system list.
            /// </summary>
            public FSharpSet<string> disappedredDrivesSet;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DisappearedDrivesFilter(FSharpSet<string> disappedredDrivesSet) {
                this.disappedredDrivesSet = disappedredDrivesSet;
            }
            public override bool Invoke(NetworkDrive item) { 
                return this.disappedredDrivesSet.Contains(item.Info.Drive);
            }
        }
        [System.Serializable]
        internal sealed partial class NetworkDriveRemover : FSharpFunc<NetworkDrive, Unit> {
            public DriveMappingManager @this;
            /// <summary>
            /// Removes each drive selected by UnavailableDriveMarker.
            /// </summary>
            public override Unit Invoke(NetworkDrive drive) { 
                this.@this.removeDrive(drive);
                return null;
            }
        }
        [System.Serializable]
        internal sealed partial class ExternalDriveAdder : FSharpFunc<SystemMappedNetworkDrive, Unit> {
            public DriveMappingManager @this;
            public override Unit Invoke(SystemMappedNetworkDrive systemMappedDrive) { 
                this.@this.addExternallyMappedDrive(systemMappedDrive);
                return null;
            }
        }
        [System.Serializable]
        internal sealed partial class UnmappedSystemDriveFilter : FSharpFunc<SystemMappedNetworkDrive, bool> {
            public DriveMappingManager @this;
            public FSharpSet<string> inMempMappedDrivesSet;
            /// <summary>
            /// True for a system drive whose normalized letter is not in the tracked-mapped set
            /// taken before the sync, so only drives new to the list are added.
            /// </summary>
            public override bool Invoke(SystemMappedNetworkDrive x) { 
                return !this.inMempMappedDrivesSet.Contains(this.@this.normalizeDriveLetter(x.Drive));
            }
        }
        [System.Serializable]
        internal sealed partial class SemaphoreGuardBody : FSharpFunc<Unit, Ply.Ply<Unit>> {
            /// <summary>
            /// Try part of AcquireSemaphoreGuard: passes the releaser on to RefreshDrivesLocked.
            /// </summary>
            public DriveMappingManager @this;
            public System.Threading.CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                return DriveMappingOps.RefreshDrivesLocked(this.@this, cancellationToken, this.disposable);
            }
        }
        [System.Serializable]
        internal sealed partial class SemaphoreGuardDisposer : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part paired with SemaphoreGuardBody; it holds the same releaser.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SemaphoreGuardDisposer(SemaphoreReleaser disposable) {
                this.disposable = disposable;
            }
        }
        [System.Serializable]
        internal sealed partial class LetterNormalizer : FSharpFunc<char, string> {
            public DriveMappingManager @this;
            /// <summary>
            /// Turns a single letter character into a string before normalizing, so char letters
            /// compare equal to other normalized letters.
            /// </summary>
            public override string Invoke(char x) { 
                return this.@this.normalizeDriveLetter(x.ToString());
            }
        }
        [System.Serializable]
        internal sealed partial class AllowedDrivesRemover : FSharpFunc<DriveInfoItem, Unit> {
            public DriveMappingManager @this;
            public LinkedList<string> allowedDrives;
            /// <summary>
            /// Removes the normalized name of each present drive from the captured list; a drive
            /// with no matching entry leaves the list unchanged.
            /// </summary>
            public override Unit Invoke(DriveInfoItem x) { 
                this.allowedDrives.Remove(this.@this.normalizeDriveLetter(x.Name));
                return null;
            }
        }
        [System.Serializable]
        internal sealed class DriveNormalizedMatcher : FSharpFunc<NetworkDrive, bool> {
            /// <summary>
            /// Letter to look for. It is compared ordinally and with case, so it must already be
            /// normalized like the stored Info.Drive values.
            /// </summary>
            public string driveNormalized;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DriveNormalizedMatcher(string driveNormalized) {
                this.driveNormalized = driveNormalized;
            }
            public override bool Invoke(NetworkDrive x) { 
                return string.Equals(x.Info.Drive, this.driveNormalized);
            }
        }
        [System.Serializable]
        internal sealed class RemovalPendingFilter : FSharpFunc<NetworkDrive, bool> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RemovalPendingFilter() {
            }
            /// <summary>
            /// Keeps drives in MapFailed state.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return x.State.IsMapFailed;
            }
            internal static readonly RemovalPendingFilter Instance = new RemovalPendingFilter();
        }
        /// <summary>
        /// Pass-through half of the pair that fills the letter and UNC in the drive-has-been-mapped
        /// message.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedTextInvokerB : FSharpFunc<string, string> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, string> innerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedTextInvokerB(FSharpFunc<string, string> innerFunction) {
                this.innerFunction = innerFunction;
            }
            public override string Invoke(string text) { 
                return this.innerFunction.Invoke(text);
            }
        }
        /// <summary>
        /// Binding half of that pair: applies the letter and wraps the remaining function.
        /// </summary>
        [System.Serializable]
        internal sealed class ComposedTextFactoryB : FSharpFunc<string, FSharpFunc<string, string>> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> outerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedTextFactoryB(FSharpFunc<string, FSharpFunc<string, string>> outerFunction) {
                this.outerFunction = outerFunction;
            }
            public override FSharpFunc<string, string> Invoke(string text) { 
                FSharpFunc<string,string> innerFunction = this.outerFunction.Invoke(text);
                return new ComposedTextInvokerB(innerFunction);
            }
        }
        [System.Serializable]
        internal sealed partial class MapDriveCompletion : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public MapDriveRequest request;
            public string driveNormalized;
            public FSharpOption<NetworkDrive> failedToMapDrive;
            public MappedDriveConfig driveSetting;
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                // The config is added and UpdateSettings is called before the tracked list
                // changes.
                this.@this.settings.MappedDriveSettings.Add(driveSetting);
                this.@this.settings.UpdateSettings();
                // The new drive takes the normalized letter and the request's UNC, and gets a
                // fresh Guid.
                NetworkDrive drive = new NetworkDrive(new NetworkDriveInfo(driveNormalized,request.ResourceUnc,System.Guid.NewGuid()),NetworkDriveState.NewMapped(driveSetting),DriveReachability.Unknown);
                NetworkDrive returnValue;
                // With an earlier failed entry, the new drive replaces it through updateDrive
                // keyed by the old Guid, and the new drive object is returned, so the caller gets
                // the new Guid rather than the old one. Without such an entry, the result of
                // addDrive is returned.
                if ((failedToMapDrive!=null))
                  {NetworkDrive failedDrive = failedToMapDrive.Value;
                    this.@this.updateDrive(failedDrive.Info.Id,drive);
                    returnValue = drive;}
                else
                  {returnValue = this.@this.addDrive(drive);}
                FSharpFunc<string,Unit> logDebug = this.@this.logDebug;
                FSharpFunc<string,FSharpFunc<string,string>> format;
                format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,FSharpFunc<string,string>>>(new PrintfFormat<FSharpFunc<string,FSharpFunc<string,string>>,Unit,string,string,System.Tuple<string,string>>("drive %s has been mapped to %s"));
                // Logs the letter and UNC as written in the request, not the normalized letter.
                logDebug.Invoke(FSharpFunc<string,string>.InvokeFast<string>(new ComposedTextFactoryB(format),request.Drive,request.ResourceUnc));
                return new Ply.Ply<NetworkDrive>(returnValue);
            }
        }
        [System.Serializable]
        internal sealed partial class AlreadyMappedCheck : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public MapDriveRequest request;
            public System.Threading.CancellationToken cancellationToken;
            public string driveNormalized;
            /// <summary>
            /// Rejects mapping a letter this manager already occupies.
            /// </summary>
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                NetworkDrive[] existingMapping;
                FSharpList<NetworkDrive> networkDrives = this.@this._networkDrivesList;
                // Collects every tracked drive on the letter, in any state.
                existingMapping = ArrayModule.OfSeq<NetworkDrive> (SeqModule.Filter<NetworkDrive> (new DriveNormalizedMatcher(driveNormalized), networkDrives));
                bool isAlreadyMapped = false;
                int i = 0;
                // Stops at the first Mapped or RemovalCandidate entry. Example: states [MapFailed,
                // MappedExternally] are both scanned, none matches, and mapping continues;
                // [MappedExternally, RemovalCandidate] stops at the second and throws. A drive
                // pending removal counts as taken because its entry is still in the list.
                while (!isAlreadyMapped && i < existingMapping.Length)
                  {int tag = existingMapping[i].State.Tag;
                    isAlreadyMapped = tag == NetworkDriveState.Tags.Mapped || tag == NetworkDriveState.Tags.RemovalCandidate;
                    i = i + 1;}
                if (isAlreadyMapped)
                  {throw new DriveAlreadyMappedException(PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Drive %s already mapped")).Invoke(request.Drive));}
                // The full match array, including failed and external entries, goes on to
                // MapDriveExecution.
                return Ply.TplPrimitives.combine<NetworkDrive> (Ply.TplPrimitives.zero, new MapDriveExecution(this.@this, request, cancellationToken, driveNormalized, existingMapping));
            }
        }
        [System.Serializable]
        internal sealed partial class MapDriveBody : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            /// <summary>
            /// Try part of MapDriveGuarded: calls MapDriveLocked with the releaser.
            /// </summary>
            public DriveMappingManager @this;
            public MapDriveRequest request;
            public System.Threading.CancellationToken cancellationToken;
            public string driveNormalized;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                return DriveMappingOps.MapDriveLocked(this.@this, request, cancellationToken, driveNormalized, disposable);
            }
        }
        [System.Serializable]
        internal sealed partial class MapDriveDisposer : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part of MapDriveGuarded; it holds the same releaser.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MapDriveDisposer(SemaphoreReleaser disposable) {
                this.disposable = disposable;
            }
        }
        [System.Serializable]
        internal sealed partial class UncValidation : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public MapDriveRequest request;
            public System.Threading.CancellationToken cancellationToken;
            /// <summary>
            /// Rejects a null, empty or whitespace-only ResourceUnc with an ArgumentException
            /// naming resourceUnc, before any mapping work starts.
            /// </summary>
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                if ((string.IsNullOrWhiteSpace(request.ResourceUnc)))
                  {throw new System.ArgumentException("resourceUnc is empty", "resourceUnc");}
                return Ply.TplPrimitives.combine<NetworkDrive> (Ply.TplPrimitives.zero, new MapDriveAfterValidation(this.@this, request, cancellationToken));
            }
        }
        [System.Serializable]
        internal sealed class UnmapRequestMatcher : FSharpFunc<NetworkDrive, bool> {
            public UnMapDriveRequest request;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UnmapRequestMatcher(UnMapDriveRequest request) {
                this.request = request;
            }
            /// <summary>
            /// Matches by Guid, so the Drive text of the unmap request plays no part in finding the
            /// drive.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Guid>(x.Info.Id,request.Id);
            }
        }
        [System.Serializable]
        internal sealed partial class UnmapDriveBody : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public UnMapDriveRequest request;
            public NetworkDrive mapping;
            /// <summary>
            /// Applies the unmap to the drive that was found, according to its state.
            /// </summary>
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                NetworkDriveState matchValue = mapping.State;
                switch (matchValue.Tag) {
                    // A drive this manager mapped is not removed at once. Its config leaves the
                    // settings and the entry becomes RemovalCandidate holding that config, so
                    // UndoRemovalBody can restore it and RemoveConfigsInit later picks it up.
                    case NetworkDriveState.Tags.Mapped: {
                        MappedDriveConfig config = ((NetworkDriveState.Mapped)matchValue)._config;
                        this.@this.settings.MappedDriveSettings.Remove(config);
                        mapping.State = NetworkDriveState.NewRemovalCandidate(config);
                        this.@this.settings.UpdateSettings();
                        FSharpFunc<string,string> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("drive %s has been marked as removal candidate "));
                        this.@this.logDebug.Invoke(format.Invoke(request.Drive));
                        return new Ply.Ply<NetworkDrive>(mapping);}
                    // A failed entry's config is dropped, the settings are saved and the entry is
                    // taken out of the list; the returned object is then set to Removed.
                    case NetworkDriveState.Tags.MapFailed: {
                        MappedDriveConfig config = ((NetworkDriveState.MapFailed)matchValue)._config;
                        this.@this.settings.MappedDriveSettings.Remove(config);
                        this.@this.settings.UpdateSettings();
                        this.@this.removeDrive(mapping);
                        mapping.State = NetworkDriveState.Removed;
                        FSharpFunc<string,string> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("drive %s has been removed"));
                        this.@this.logDebug.Invoke(format.Invoke(request.Drive));
                        return new Ply.Ply<NetworkDrive>(mapping);}
                    // Drives mapped outside this manager are refused with DriveMapException.
                    case NetworkDriveState.Tags.MappedExternally: {
                        FSharpFunc<string,string> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Drive \'%s\' can\'t be unmapped."));
                        throw new DriveMapException(format.Invoke(request.Drive));}
                    // Any other state, for example one already RemovalCandidate, is returned
                    // unchanged, so repeating an unmap has no further effect.
                    default: {
                        return new Ply.Ply<NetworkDrive>(mapping);}
                }
            }
        }
        [System.Serializable]
        internal sealed partial class UnmapDriveLookup : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public UnMapDriveRequest request;
            /// <summary>
            /// Finds the target by Guid and refuses a drive that holds a system folder before any
            /// unmapping happens.
            /// </summary>
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                FSharpOption<NetworkDrive> existingMappingOption;
                FSharpList<NetworkDrive> networkDrives = this.@this._networkDrivesList;
                existingMappingOption = SeqModule.TryFind<NetworkDrive> (new UnmapRequestMatcher(request), networkDrives);
                // If no drive has this Guid, the request fails with DriveMapException 'is not
                // mapped', naming request.Drive.
                if ((existingMappingOption!=null))
                  {NetworkDrive existingMapping = existingMappingOption.Value;
                    string driveNormalized = this.@this.normalizeDriveLetter(existingMapping.Info.Drive);
                    // The system folder and the logs folder are reduced to drive letters with
                    // normalizeDriveLetter.
                    string[] systemFolders = new string[]{this.@this.systemFolder, this.@this.settings.SystemCoreSettings.LogsFolder};
                    string[] systemDrives = new string[systemFolders.Length];
                    for (int i = 0; i<systemDrives.Length; i = i+1)
                      {systemDrives[i] = this.@this.normalizeDriveLetter(systemFolders[i]);}
                    bool isSessionSystemFolder = false;
                    int j = 0;
                    // Scans until a system-folder letter equals the target's normalized letter.
                    // Example: if the logs folder sits on the target's letter, the second
                    // comparison matches and the unmap is refused.
                    while (!isSessionSystemFolder && j < systemDrives.Length)
                      {isSessionSystemFolder = string.Equals(systemDrives[j], driveNormalized);
                        j = j + 1;}
                    if ((isSessionSystemFolder))
                      {throw new DriveMapException(PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Drive \'%s\' can\'t be unmapped.")).Invoke(request.Drive));}
                    // Only a drive that passed the folder check reaches UnmapDriveBody.
                    return Ply.TplPrimitives.combine<NetworkDrive> (Ply.TplPrimitives.zero, new UnmapDriveBody(this.@this, request, existingMapping));}
                else
                  {throw new DriveMapException(PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Drive \'%s\' is not mapped")).Invoke(request.Drive));}
            }
        }
        [System.Serializable]
        internal sealed partial class UnmapDriveGuardBody : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public UnMapDriveRequest request;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                // Try part of UnmapDriveGuarded: calls UnmapDriveLocked with the releaser.
                return DriveMappingOps.UnmapDriveLocked(this.@this, request, disposable);
            }
        }
        [System.Serializable]
        internal sealed partial class UnmapGuardDisposer : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part of UnmapDriveGuarded; it holds the same releaser.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UnmapGuardDisposer(SemaphoreReleaser disposable) {
                this.disposable = disposable;
            }
        }
        [System.Serializable]
        internal sealed class RemovalCandidateConfigSelector : FSharpFunc<NetworkDrive, FSharpOption<MappedDriveConfig>> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RemovalCandidateConfigSelector() {
            }
            /// <summary>
            /// Choose callback for RemoveConfigsInit: returns the config stored in a
            /// RemovalCandidate state, and None for every other state.
            /// </summary>
            public override FSharpOption<MappedDriveConfig> Invoke(NetworkDrive x) { 
                NetworkDriveState matchValue = x.State;
                if ((matchValue.Tag==NetworkDriveState.Tags.RemovalCandidate))
                  {MappedDriveConfig config = ((NetworkDriveState.RemovalCandidate)matchValue)._config;
                    return FSharpOption<MappedDriveConfig>.Some(config);}
                else
                  {return null;}
            }
            internal static readonly RemovalCandidateConfigSelector Instance = new RemovalCandidateConfigSelector();
        }
        [System.Serializable]
        internal sealed class ComposedTextInvokerC : FSharpFunc<string, string> {
            /// <summary>
            /// Pass-through wrapper that forwards the second string to a partly applied two-string
            /// format.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, string> innerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedTextInvokerC(FSharpFunc<string, string> innerFunction) {
                this.innerFunction = innerFunction;
            }
            public override string Invoke(string text) { 
                return this.innerFunction.Invoke(text);
            }
        }
        [System.Serializable]
        internal sealed class ComposedTextFactoryC : FSharpFunc<string, FSharpFunc<string, string>> {
            /// <summary>
            /// Applies the first string to a curried format and wraps the rest in
            /// ComposedTextInvokerC.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public FSharpFunc<string, FSharpFunc<string, string>> outerFunction;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ComposedTextFactoryC(FSharpFunc<string, FSharpFunc<string, string>> outerFunction) {
                this.outerFunction = outerFunction;
            }
            public override FSharpFunc<string, string> Invoke(string text) { 
                FSharpFunc<string,string> innerFunction = this.outerFunction.Invoke(text);
                return new ComposedTextInvokerC(innerFunction);
            }
        }
        /// <summary>
        /// Loop condition for RemoveConfigsLoop: advances the shared config enumerator.
        /// </summary>
        [System.Serializable]
        internal sealed class ConfigEnumeratorMoveNext : FSharpFunc<Unit, bool> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MappedDriveConfig> enumerator;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ConfigEnumeratorMoveNext(IEnumerator<MappedDriveConfig> enumerator) {
                this.enumerator = enumerator;
            }
            public override bool Invoke(Unit unitVar) { 
                return enumerator.MoveNext();
            }
        }
        [System.Serializable]
        internal sealed partial class ConfigLoopBody : FSharpFunc<Unit, Ply.Ply<Unit>> {
            /// <summary>
            /// Loop body state; the enumerator is the same instance that ConfigEnumeratorMoveNext
            /// advances.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public DriveMappingManager @this;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public System.Threading.CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MappedDriveConfig> enumerator;
            /// <summary>
            /// Reads Current only after ConfigEnumeratorMoveNext has returned true, and removes
            /// that config through RemoveDriveConfig.
            /// </summary>
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                return DriveMappingOps.RemoveDriveConfig(this.@this, cancellationToken, this.enumerator.Current);
            }
        }
        [System.Serializable]
        internal sealed partial class ConfigLoopGuard : FSharpFunc<Unit, Ply.Ply<Unit>> {
            /// <summary>
            /// Try part of RemoveConfigsInit: runs the loop over the enumerator that
            /// ConfigLoopDisposer also holds.
            /// </summary>
            public DriveMappingManager @this;
            public System.Threading.CancellationToken cancellationToken;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MappedDriveConfig> disposable;
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                return DriveMappingOps.RemoveConfigsLoop(this.@this, cancellationToken, disposable);
            }
        }
        [System.Serializable]
        internal sealed partial class ConfigLoopDisposer : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part of the config removal loop; it holds the same enumerator.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public IEnumerator<MappedDriveConfig> disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ConfigLoopDisposer(IEnumerator<MappedDriveConfig> disposable) {
                this.disposable = disposable;
            }
        }
        [System.Serializable]
        internal sealed partial class MappingInitCheck : FSharpFunc<Unit, Ply.Ply<Unit>> {
            public DriveMappingManager @this;
            public System.Threading.CancellationToken cancellationToken;
            /// <summary>
            /// Busy check ahead of config removal: any state but Ready throws, and otherwise
            /// RemoveConfigsStart runs.
            /// </summary>
            public override Ply.Ply<Unit> Invoke(Unit unitVar) { 
                MappingInitState currentState = this.@this._mappingInitState;
                MappingInitState readyState = MappingInitState.Ready;
                if ((!currentState.Equals(readyState, LanguagePrimitives.GenericEqualityComparer)))
                  {throw new System.Exception("Mapping drives is busy, try again later");}
                return Ply.TplPrimitives.combine<Unit> (Ply.TplPrimitives.zero, new RemoveConfigsStart(this.@this, cancellationToken));
            }
        }
        [System.Serializable]
        internal sealed class UndoRemovalMatcher : FSharpFunc<NetworkDrive, bool> {
            public UndoDriveRemovalRequest request;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UndoRemovalMatcher(UndoDriveRemovalRequest request) {
                this.request = request;
            }
            /// <summary>
            /// Matches a drive by Guid for the undo request.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Guid>(x.Info.Id,request.Id);
            }
        }
        [System.Serializable]
        internal sealed partial class UndoRemovalBody : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public UndoDriveRemovalRequest request;
            /// <summary>
            /// Restores a drive that an unmap marked for removal.
            /// </summary>
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                FSharpOption<NetworkDrive> existingMappingOption;
                FSharpList<NetworkDrive> networkDrives = this.@this._networkDrivesList;
                existingMappingOption = SeqModule.TryFind<NetworkDrive> (new UndoRemovalMatcher(request), networkDrives);
                if ((existingMappingOption!=null))
                  {NetworkDrive existingMapping = existingMappingOption.Value;
                    NetworkDriveState matchValue = existingMapping.State;
                    switch (matchValue.Tag) {
                        // External and failed entries hold no pending removal, so undo is refused
                        // with DriveMapException.
                        case NetworkDriveState.Tags.MappedExternally:
                        case NetworkDriveState.Tags.MapFailed: {
                            FSharpFunc<string,string> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Drive \'%s\' can\'t be remapped."));
                            throw new DriveMapException(format.Invoke(request.Drive));}
                        // The config kept in the RemovalCandidate state goes back into
                        // MappedDriveSettings, the entry returns to Mapped in place with the same
                        // Guid, and the settings are saved. This reverses the Mapped branch of
                        // UnmapDriveBody.
                        case NetworkDriveState.Tags.RemovalCandidate: {
                            MappedDriveConfig config = ((NetworkDriveState.RemovalCandidate)matchValue)._config;
                            this.@this.settings.MappedDriveSettings.Add(config);
                            existingMapping.State = NetworkDriveState.NewMapped(config);
                            this.@this.settings.UpdateSettings();
                            FSharpFunc<string,string> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("drive %s has been recovered from RemovalCandidate "));
                            this.@this.logDebug.Invoke(format.Invoke(request.Drive));
                            return new Ply.Ply<NetworkDrive>(existingMapping);}
                        // Drives that are already Mapped, or in any other state, are returned
                        // unchanged.
                        default: {
                            return new Ply.Ply<NetworkDrive>(existingMapping);}
                    }}
                else
                  {throw new DriveMapException(PrintfModule.PrintFormatToStringThen<FSharpFunc<string,string>>(new PrintfFormat<FSharpFunc<string,string>,Unit,string,string,string>("Drive \'%s\' is not mapped")).Invoke(request.Drive));}
            }
        }
        [System.Serializable]
        internal sealed partial class UndoRemovalGuardBody : FSharpFunc<Unit, Ply.Ply<NetworkDrive>> {
            public DriveMappingManager @this;
            public UndoDriveRemovalRequest request;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            /// <summary>
            /// Try part of UndoRemovalGuarded: calls UndoRemovalLocked with the releaser.
            /// </summary>
            public override Ply.Ply<NetworkDrive> Invoke(Unit unitVar) { 
                return DriveMappingOps.UndoRemovalLocked(this.@this, request, disposable);
            }
        }
        [System.Serializable]
        internal sealed partial class UndoRemovalDisposer : FSharpFunc<Unit, Unit> {
            /// <summary>
            /// Finally part of UndoRemovalGuarded; it holds the same releaser.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public SemaphoreReleaser disposable;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal UndoRemovalDisposer(SemaphoreReleaser disposable) {
                this.disposable = disposable;
            }
        }
        [System.Serializable]
        internal sealed partial class DriveLetterSelector : FSharpFunc<NetworkDrive, FSharpOption<string>> {
            public DriveMappingManager @this;
            /// <summary>
            /// Gives the normalized letter of a drive in the Mapped, MappedExternally or
            /// RemovalCandidate state; MapFailed and other states give None.
            /// </summary>
            public override FSharpOption<string> Invoke(NetworkDrive mappedDrive) { 
                switch (mappedDrive.State.Tag) {
                    case NetworkDriveState.Tags.Mapped:
                    case NetworkDriveState.Tags.MappedExternally:
                    case NetworkDriveState.Tags.RemovalCandidate: {
                        return FSharpOption<string>.Some(this.@this.normalizeDriveLetter(mappedDrive.Info.Drive));}
                    default: {
                        return null;}
                }
            }
        }
        [System.Serializable]
        internal sealed partial class LocalDriveInfoFilter : FSharpFunc<DriveInfoItem, FSharpOption<LocalDriveInfo>> {
            public DriveMappingManager @this;
            public FSharpSet<string> excludesDrives;
            /// <summary>
            /// Turns a drive item into LocalDriveInfo. Letters in excludesDrives and drives that
            /// are not ready are dropped. Any exception while reading the item drops only that
            /// drive instead of failing the whole list.
            /// </summary>
            public override FSharpOption<LocalDriveInfo> Invoke(DriveInfoItem v) { 
                try 
                  {if ((SetModule.Contains<string> (this.@this.normalizeDriveLetter(v.Name), this.excludesDrives)))
                    {return null;}
                  else
                    {if ((v.IsReady))
                      {return FSharpOption<LocalDriveInfo>.Some(new LocalDriveInfo(this.@this.normalizeDriveLetter(v.Name),v.Name,v.VolumeLabel));}
                    else
                      {return null;}}}
                catch (System.Exception)
                  {return null;}
            }
        }
        [System.Serializable]
        internal sealed partial class LocalDriveInfoLoader : FSharpFunc<Unit, Ply.Ply<LocalDriveInfo[]>> {
            /// <summary>
            /// Holds the per-item filter together with the awaiter of a task that yields the drive
            /// items.
            /// </summary>
            public FSharpFunc<DriveInfoItem, FSharpOption<LocalDriveInfo>> filtered;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)] public System.Runtime.CompilerServices.TaskAwaiter<DriveInfoItem[]> awaiter;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal LocalDriveInfoLoader(FSharpFunc<DriveInfoItem, FSharpOption<LocalDriveInfo>> filtered, System.Runtime.CompilerServices.TaskAwaiter<DriveInfoItem[]> awaiter) {
                this.filtered = filtered;
                this.awaiter = awaiter;
            }
        }
        [System.Serializable]
        internal sealed class DriveComparer : OptimizedClosures.FSharpFunc<NetworkDrive, NetworkDrive, int> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DriveComparer() {
            }
            /// <summary>
            /// Orders drives by letter with string.CompareTo. On equal letters, x sorts after y
            /// when x is Mapped and before y otherwise, so the comparison never returns 0. Example:
            /// 'E' against 'F' is negative, and two entries on 'E' with x Mapped give 1.
            /// </summary>
            public override int Invoke(NetworkDrive x, NetworkDrive y) { 
                int result = x.Info.Drive.CompareTo(y.Info.Drive);
                if ((result!=0))
                  {return result;}
                else
                  {if ((x.State.IsMapped))
                    {return 1;}
                  else
                    {return -1;}}
            }
            internal static readonly DriveComparer Instance = new DriveComparer();
        }
        [System.Serializable]
        internal sealed class DriveEqualityMatcher : FSharpFunc<NetworkDrive, bool> {
            public NetworkDrive drive;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DriveEqualityMatcher(NetworkDrive drive) {
                this.drive = drive;
            }
            /// <summary>
            /// Compares the whole drive with F# generic equality.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<NetworkDrive>(x,this.drive);
            }
        }
        [System.Serializable]
        internal sealed class GuidMatcher : FSharpFunc<NetworkDrive, bool> {
            public System.Guid guid;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GuidMatcher(System.Guid guid) {
                this.guid = guid;
            }
            /// <summary>
            /// Matches a drive by its Guid.
            /// </summary>
            public override bool Invoke(NetworkDrive x) { 
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Guid>(x.Info.Id,this.guid);
            }
        }
        [System.Serializable]
        internal sealed class MemorizedDriveXmlSelector : FSharpFunc<MemorizedMappedDrive, System.Xml.Linq.XElement> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MemorizedDriveXmlSelector() {
            }
            /// <summary>
            /// Serializes a memorized drive as an XML element named 'Map'.
            /// </summary>
            public override System.Xml.Linq.XElement Invoke(MemorizedMappedDrive x) { 
                return x.ToXml("Map");
            }
            internal static readonly MemorizedDriveXmlSelector Instance = new MemorizedDriveXmlSelector();
        }
        [System.Serializable]
        internal sealed class MemorizedDriveSelector : FSharpFunc<NetworkDrive, FSharpOption<MemorizedMappedDrive>> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MemorizedDriveSelector() {
            }
            /// <summary>
            /// Picks what to remember. Mapped and RemovalCandidate drives become memorized entries
            /// with the same letter, UNC and state, while failed, external and other drives are not
            /// remembered. Remembered RemovalCandidate entries are what LoadMappedDrives later
            /// sends through its removal loop.
            /// </summary>
            public override FSharpOption<MemorizedMappedDrive> Invoke(NetworkDrive x) { 
                switch (x.State.Tag) {
                    case NetworkDriveState.Tags.Mapped: {
                        return FSharpOption<MemorizedMappedDrive>.Some(new MemorizedMappedDrive(x.Info.Drive,x.Info.ResourceUnc,MemorizedDriveState.Mapped));}
                    case NetworkDriveState.Tags.RemovalCandidate: {
                        return FSharpOption<MemorizedMappedDrive>.Some(new MemorizedMappedDrive(x.Info.Drive,x.Info.ResourceUnc,MemorizedDriveState.RemovalCandidate));}
                    default: {
                        return null;}
                }
            }
            internal static readonly MemorizedDriveSelector Instance = new MemorizedDriveSelector();
        }
    }
}
