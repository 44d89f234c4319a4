using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Ply;
using DriveMappingManager = Morph.Server.FSLogic.DriveMapping.DriveMappingManager;
using SemaphoreReleaser = Morph.Server.FSLogic.DriveMapping.SemaphoreReleaser;

namespace App.Connectors
{
    /// <summary>
    /// The pieces of the drive mapping workflows that DriveMappingOps names and does not hold: the
    /// closures' constructors and the bodies of the disposers and awaiting steps, the steps that call
    /// the mapper provider (mapping, unmapping, querying the system's drives), the steps that take the
    /// semaphore before the guarded parts, and the entry points of DriveMappingManager.
    /// </summary>
    internal static partial class DriveMappingOps
    {
        internal sealed partial class MemorizedDriveBody
        {
            internal MemorizedDriveBody(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, IEnumerator<MemorizedMappedDrive> enumerator)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
                this.enumerator = enumerator;
            }
        }

        internal sealed partial class MemorizedDriveLoopBody
        {
            internal MemorizedDriveLoopBody(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, IEnumerator<MemorizedMappedDrive> disposable)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
                this.disposable = disposable;
            }
        }

        internal sealed partial class SystemMappedDriveMatcher
        {
            internal SystemMappedDriveMatcher(DriveMappingManager @this, SystemMappedNetworkDrive systemMapped)
            {
                this.@this = @this;
                this.systemMapped = systemMapped;
            }
        }

        internal sealed partial class MappedDriveConfigMatcher
        {
            internal MappedDriveConfigMatcher(DriveMappingManager @this, SystemMappedNetworkDrive systemMapped)
            {
                this.@this = @this;
                this.systemMapped = systemMapped;
            }
        }

        internal sealed partial class AlreadyMappedDriveHandler
        {
            internal AlreadyMappedDriveHandler(DriveMappingManager @this, MappedDriveConfig[] driveSettings, FSharpList<MemorizedMappedDrive> memorizedMappedDrives)
            {
                this.@this = @this;
                this.driveSettings = driveSettings;
                this.memorizedMappedDrives = memorizedMappedDrives;
            }
        }

        internal sealed partial class ExternalDriveHandler
        {
            internal ExternalDriveHandler(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class NetworkDriveConfigMatcher
        {
            internal NetworkDriveConfigMatcher(DriveMappingManager @this, MappedDriveConfig driveSetting)
            {
                this.@this = @this;
                this.driveSetting = driveSetting;
            }
        }

        internal sealed partial class MappedDriveConfigResolver
        {
            internal MappedDriveConfigResolver(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class NetworkDriveAdder
        {
            internal NetworkDriveAdder(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class MappedDrivesInitializer
        {
            internal MappedDrivesInitializer(DriveMappingManager @this, NetworkDrive[] mappedDrives)
            {
                this.@this = @this;
                this.mappedDrives = mappedDrives;
            }
        }

        internal sealed partial class SemaphoreRelease
        {
            internal SemaphoreRelease(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class InitFailureHandler
        {
            internal InitFailureHandler(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class MappingInitAttempt
        {
            internal MappingInitAttempt(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
            }
        }

        internal sealed partial class SystemDriveNormalizer
        {
            internal SystemDriveNormalizer(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class NetworkDriveRemover
        {
            internal NetworkDriveRemover(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class ExternalDriveAdder
        {
            internal ExternalDriveAdder(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class UnmappedSystemDriveFilter
        {
            internal UnmappedSystemDriveFilter(DriveMappingManager @this, FSharpSet<string> inMempMappedDrivesSet)
            {
                this.@this = @this;
                this.inMempMappedDrivesSet = inMempMappedDrivesSet;
            }
        }

        internal sealed partial class SemaphoreGuardBody
        {
            internal SemaphoreGuardBody(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, SemaphoreReleaser disposable)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
                this.disposable = disposable;
            }
        }

        internal sealed partial class LetterNormalizer
        {
            internal LetterNormalizer(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class AllowedDrivesRemover
        {
            internal AllowedDrivesRemover(DriveMappingManager @this, LinkedList<string> allowedDrives)
            {
                this.@this = @this;
                this.allowedDrives = allowedDrives;
            }
        }

        internal sealed partial class MapDriveCompletion
        {
            internal MapDriveCompletion(DriveMappingManager @this, MapDriveRequest request, string driveNormalized, FSharpOption<NetworkDrive> failedToMapDrive, MappedDriveConfig driveSetting)
            {
                this.@this = @this;
                this.request = request;
                this.driveNormalized = driveNormalized;
                this.failedToMapDrive = failedToMapDrive;
                this.driveSetting = driveSetting;
            }
        }

        internal sealed partial class AlreadyMappedCheck
        {
            internal AlreadyMappedCheck(DriveMappingManager @this, MapDriveRequest request, System.Threading.CancellationToken cancellationToken, string driveNormalized)
            {
                this.@this = @this;
                this.request = request;
                this.cancellationToken = cancellationToken;
                this.driveNormalized = driveNormalized;
            }
        }

        internal sealed partial class MapDriveBody
        {
            internal MapDriveBody(DriveMappingManager @this, MapDriveRequest request, System.Threading.CancellationToken cancellationToken, string driveNormalized, SemaphoreReleaser disposable)
            {
                this.@this = @this;
                this.request = request;
                this.cancellationToken = cancellationToken;
                this.driveNormalized = driveNormalized;
                this.disposable = disposable;
            }
        }

        internal sealed partial class UncValidation
        {
            internal UncValidation(DriveMappingManager @this, MapDriveRequest request, System.Threading.CancellationToken cancellationToken)
            {
                this.@this = @this;
                this.request = request;
                this.cancellationToken = cancellationToken;
            }
        }

        internal sealed partial class UnmapDriveBody
        {
            internal UnmapDriveBody(DriveMappingManager @this, UnMapDriveRequest request, NetworkDrive mapping)
            {
                this.@this = @this;
                this.request = request;
                this.mapping = mapping;
            }
        }

        internal sealed partial class UnmapDriveLookup
        {
            internal UnmapDriveLookup(DriveMappingManager @this, UnMapDriveRequest request)
            {
                this.@this = @this;
                this.request = request;
            }
        }

        internal sealed partial class UnmapDriveGuardBody
        {
            internal UnmapDriveGuardBody(DriveMappingManager @this, UnMapDriveRequest request, SemaphoreReleaser disposable)
            {
                this.@this = @this;
                this.request = request;
                this.disposable = disposable;
            }
        }

        internal sealed partial class ConfigLoopBody
        {
            internal ConfigLoopBody(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, IEnumerator<MappedDriveConfig> enumerator)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
                this.enumerator = enumerator;
            }
        }

        internal sealed partial class ConfigLoopGuard
        {
            internal ConfigLoopGuard(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken, IEnumerator<MappedDriveConfig> disposable)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
                this.disposable = disposable;
            }
        }

        internal sealed partial class MappingInitCheck
        {
            internal MappingInitCheck(DriveMappingManager @this, System.Threading.CancellationToken cancellationToken)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
            }
        }

        internal sealed partial class UndoRemovalBody
        {
            internal UndoRemovalBody(DriveMappingManager @this, UndoDriveRemovalRequest request)
            {
                this.@this = @this;
                this.request = request;
            }
        }

        internal sealed partial class UndoRemovalGuardBody
        {
            internal UndoRemovalGuardBody(DriveMappingManager @this, UndoDriveRemovalRequest request, SemaphoreReleaser disposable)
            {
                this.@this = @this;
                this.request = request;
                this.disposable = disposable;
            }
        }

        internal sealed partial class DriveLetterSelector
        {
            internal DriveLetterSelector(DriveMappingManager @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class LocalDriveInfoFilter
        {
            internal LocalDriveInfoFilter(DriveMappingManager @this, FSharpSet<string> excludesDrives)
            {
                this.@this = @this;
                this.excludesDrives = excludesDrives;
            }
        }

        internal sealed partial class TaskAwaiterStep
        {
            /// <summary>
            /// The unmapping of a drive the memo left as a removal candidate: its outcome is not
            /// looked at.
            /// </summary>
            public override Ply<Unit> Invoke(Unit unitVar)
            {
                awaiter.GetResult();
                return TplPrimitives.zero;
            }
        }

        internal sealed partial class MemorizedDriveDisposer
        {
            public override Unit Invoke(Unit unitVar) { disposable.Dispose(); return null; }
        }

        internal sealed partial class SemaphoreGuardDisposer
        {
            public override Unit Invoke(Unit unitVar) { disposable.Dispose(); return null; }
        }

        internal sealed partial class MapDriveDisposer
        {
            public override Unit Invoke(Unit unitVar) { disposable.Dispose(); return null; }
        }

        internal sealed partial class UnmapGuardDisposer
        {
            public override Unit Invoke(Unit unitVar) { disposable.Dispose(); return null; }
        }

        internal sealed partial class ConfigLoopDisposer
        {
            public override Unit Invoke(Unit unitVar) { disposable.Dispose(); return null; }
        }

        internal sealed partial class UndoRemovalDisposer
        {
            public override Unit Invoke(Unit unitVar) { disposable.Dispose(); return null; }
        }

        internal sealed partial class LocalDriveInfoLoader
        {
            public override Ply<LocalDriveInfo[]> Invoke(Unit unitVar)
            {
                return new Ply<LocalDriveInfo[]>(ArrayModule.Choose(filtered, awaiter.GetResult()));
            }
        }

        internal static FSharpFunc<T, bool> Not<T>(FSharpFunc<T, bool> predicate)
        {
            return FSharpFunc<T, bool>.FromConverter(x => !predicate.Invoke(x));
        }

        /// <summary>
        /// Unmaps a drive the memo left as a removal candidate.
        /// </summary>
        internal static Ply<Unit> ProcessMemorizedDrive(DriveMappingManager @this, CancellationToken cancellationToken, MemorizedMappedDrive memorizedDrive)
        {
            TaskAwaiter<FSharpResult<Unit, string>> awaiter = @this.mapperProvider.UnmapDriveAsync(memorizedDrive.Drive, cancellationToken).GetAwaiter();
            if (awaiter.IsCompleted)
            {
                awaiter.GetResult();
                return TplPrimitives.zero;
            }
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<FSharpResult<Unit, string>>, FSharpResult<Unit, string>>(ref awaiter, new TaskAwaiterStep(awaiter));
        }

        /// <summary>
        /// Unmaps the drive of a removal candidate's setting and logs how it went.
        /// </summary>
        internal static Ply<Unit> RemoveDriveConfig(DriveMappingManager @this, CancellationToken cancellationToken, MappedDriveConfig config)
        {
            return FromTask(@this.mapperProvider.UnmapDriveAsync(config.Drive, cancellationToken), result => LogRemovalResult(@this, config, result));
        }

        /// <summary>
        /// Holding the semaphore: brings the list in line with the drives the system has mapped now.
        /// </summary>
        internal static Ply<Unit> RefreshDrivesLocked(DriveMappingManager @this, CancellationToken cancellationToken, SemaphoreReleaser releaser)
        {
            return FromTask(@this.mapperProvider.QueryMappedDisksAsync(cancellationToken), systemDrives => SyncSystemDrives(@this, systemDrives));
        }

        /// <summary>
        /// The rest of the start, after the removal candidates of the memo are unmapped: the drives
        /// mapped on the system are adopted (when the memo and a setting name them) or listed as
        /// mapped by others, each setting whose letter is still free is mapped, and the results are
        /// added under the semaphore, which makes the manager ready.
        /// </summary>
        internal sealed class MappedDrivesLoader : FSharpFunc<Unit, Ply<Unit>>
        {
            public DriveMappingManager @this;
            public CancellationToken cancellationToken;
            public MappedDriveConfig[] driveSettings;
            public FSharpOption<FSharpList<MemorizedMappedDrive>> memorizedDrives;

            internal MappedDrivesLoader(DriveMappingManager @this, CancellationToken cancellationToken, MappedDriveConfig[] driveSettings, FSharpOption<FSharpList<MemorizedMappedDrive>> memorizedDrives)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
                this.driveSettings = driveSettings;
                this.memorizedDrives = memorizedDrives;
            }

            public override Ply<Unit> Invoke(Unit unitVar)
            {
                return FromTask(LoadAsync(), mappedDrives => ClearMappedDrives(@this, mappedDrives, null));
            }

            private async Task<NetworkDrive[]> LoadAsync()
            {
                List<SystemMappedNetworkDrive> systemDrives = await @this.mapperProvider.QueryMappedDisksAsync(cancellationToken).ConfigureAwait(false);
                FSharpFunc<SystemMappedNetworkDrive, Unit> handler = memorizedDrives != null
                    ? new AlreadyMappedDriveHandler(@this, driveSettings, memorizedDrives.Value)
                    : new ExternalDriveHandler(@this);
                SeqModule.Iterate(handler, systemDrives);
                List<NetworkDrive> mappedDrives = new List<NetworkDrive>();
                foreach (MappedDriveConfig driveSetting in ArrayModule.Choose(new MappedDriveConfigResolver(@this), driveSettings))
                {
                    FSharpResult<Unit, string> mapResult = await @this.mapperProvider.MapDriveAsync(driveSetting.Drive, driveSetting.ResourceUnc, driveSetting.Authentication, cancellationToken).ConfigureAwait(false);
                    mappedDrives.Add(await TplPrimitives.runAsTask(new PlyThunk<NetworkDrive>(() => MapDriveResult(@this, driveSetting, mapResult))).ConfigureAwait(false));
                }
                await @this._semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                return mappedDrives.ToArray();
            }
        }

        /// <summary>
        /// The start: takes the semaphore, then loads the drives.
        /// </summary>
        internal sealed class MappingInitBody : FSharpFunc<Unit, Ply<Unit>>
        {
            public DriveMappingManager @this;
            public CancellationToken cancellationToken;

            internal MappingInitBody(DriveMappingManager @this, CancellationToken cancellationToken)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
            }

            public override Ply<Unit> Invoke(Unit unitVar)
            {
                return AfterSemaphore(@this, cancellationToken, () => LoadMappedDrives(@this, cancellationToken, null));
            }
        }

        /// <summary>
        /// Takes the semaphore, then unmaps the drives of the removal candidates.
        /// </summary>
        internal sealed class RemoveConfigsStart : FSharpFunc<Unit, Ply<Unit>>
        {
            public DriveMappingManager @this;
            public CancellationToken cancellationToken;

            internal RemoveConfigsStart(DriveMappingManager @this, CancellationToken cancellationToken)
            {
                this.@this = @this;
                this.cancellationToken = cancellationToken;
            }

            public override Ply<Unit> Invoke(Unit unitVar)
            {
                return AfterSemaphore(@this, cancellationToken, () => RemoveConfigsInit(@this, cancellationToken, null));
            }
        }

        /// <summary>
        /// A request with a UNC: takes the semaphore and maps under it.
        /// </summary>
        internal sealed class MapDriveAfterValidation : FSharpFunc<Unit, Ply<NetworkDrive>>
        {
            public DriveMappingManager @this;
            public MapDriveRequest request;
            public CancellationToken cancellationToken;

            internal MapDriveAfterValidation(DriveMappingManager @this, MapDriveRequest request, CancellationToken cancellationToken)
            {
                this.@this = @this;
                this.request = request;
                this.cancellationToken = cancellationToken;
            }

            public override Ply<NetworkDrive> Invoke(Unit unitVar)
            {
                string driveNormalized = @this.normalizeDriveLetter(request.Drive);
                return AfterSemaphore(@this, cancellationToken, () => MapDriveGuarded(@this, request, cancellationToken, driveNormalized, null));
            }
        }

        /// <summary>
        /// The letter is free: maps the share with the request's account; a record that failed to
        /// map on the letter is the one the new drive replaces.
        /// </summary>
        internal sealed class MapDriveExecution : FSharpFunc<Unit, Ply<NetworkDrive>>
        {
            public DriveMappingManager @this;
            public MapDriveRequest request;
            public CancellationToken cancellationToken;
            public string driveNormalized;
            public NetworkDrive[] existingMapping;

            internal MapDriveExecution(DriveMappingManager @this, MapDriveRequest request, CancellationToken cancellationToken, string driveNormalized, NetworkDrive[] existingMapping)
            {
                this.@this = @this;
                this.request = request;
                this.cancellationToken = cancellationToken;
                this.driveNormalized = driveNormalized;
                this.existingMapping = existingMapping;
            }

            public override Ply<NetworkDrive> Invoke(Unit unitVar)
            {
                FSharpOption<NetworkDrive> failedToMapDrive = SeqModule.TryFind(RemovalPendingFilter.Instance, existingMapping);
                MappedDriveConfig driveSetting = new MappedDriveConfig(driveNormalized, request.ResourceUnc, request.Authentication);
                return FromTask(
                    @this.mapperProvider.MapDriveAsync(driveNormalized, request.ResourceUnc, request.Authentication, cancellationToken),
                    mapResult => ValidateMapDrive(@this, request, driveNormalized, failedToMapDrive, driveSetting, mapResult));
            }
        }

        internal static Task<NetworkDrive> UnmapDriveAsync(DriveMappingManager @this, UnMapDriveRequest request, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask(new PlyThunk<NetworkDrive>(() => AfterSemaphore(@this, cancellationToken, () => UnmapDriveGuarded(@this, request, null))));
        }

        internal static Task<NetworkDrive> UndoRemovalAsync(DriveMappingManager @this, UndoDriveRemovalRequest request, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask(new PlyThunk<NetworkDrive>(() => AfterSemaphore(@this, cancellationToken, () => UndoRemovalGuarded(@this, request, null))));
        }

        internal static Task RefreshDrivesAsync(DriveMappingManager @this, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask(new PlyThunk<Unit>(() => AfterSemaphore(@this, cancellationToken, () => AcquireSemaphoreGuard(@this, cancellationToken, null))));
        }

        /// <summary>
        /// The ready drives of the machine, but those whose letter a listed network drive holds.
        /// </summary>
        internal static Task<LocalDriveInfo[]> GetLocalDrivesAsync(DriveMappingManager @this, CancellationToken cancellationToken)
        {
            FSharpSet<string> excludedDrives = new FSharpSet<string>(ListModule.Choose(new DriveLetterSelector(@this), @this._networkDrivesList));
            TaskAwaiter<DriveInfoItem[]> awaiter = @this.agentFileSystem.GetDrivesAsync(cancellationToken).GetAwaiter();
            LocalDriveInfoLoader loader = new LocalDriveInfoLoader(new LocalDriveInfoFilter(@this, excludedDrives), awaiter);
            return TplPrimitives.runAsTask(new PlyThunk<LocalDriveInfo[]>(() => awaiter.IsCompleted
                ? loader.Invoke(null)
                : TplPrimitives.Binder<LocalDriveInfo[]>.Await<TaskAwaiter<DriveInfoItem[]>, DriveInfoItem[]>(ref awaiter, loader)));
        }

        /// <summary>
        /// The letters A: to Z: but those of the machine's own drives and those a listed network
        /// drive holds.
        /// </summary>
        internal static async Task<string[]> GetAvailableDrivesAsync(DriveMappingManager @this, CancellationToken cancellationToken)
        {
            DriveInfoItem[] drives = await @this.agentFileSystem.GetDrivesAsync(cancellationToken).ConfigureAwait(false);
            FSharpSet<string> occupied = new FSharpSet<string>(ListModule.Choose(new DriveLetterSelector(@this), @this._networkDrivesList));
            LetterNormalizer letterNormalizer = new LetterNormalizer(@this);
            LinkedList<string> allowedDrives = new LinkedList<string>(
                Enumerable.Range('A', 26).Select(c => letterNormalizer.Invoke((char)c)).Where(letter => !occupied.Contains(letter)));
            return await TplPrimitives.runAsTask(new PlyThunk<string[]>(() => GetAllowedDrives(@this, allowedDrives, drives))).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits for the semaphore, then runs the step that expects to hold it.
        /// </summary>
        internal static Ply<T> AfterSemaphore<T>(DriveMappingManager @this, CancellationToken cancellationToken, Func<Ply<T>> next)
        {
            return FromTask(WaitAsync(@this._semaphore, cancellationToken), _ => next());
        }

        private static async Task<Unit> WaitAsync(SemaphoreSlim semaphore, CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// Awaits the task inside a workflow, then goes on with its result.
        /// </summary>
        internal static Ply<TResult> FromTask<T, TResult>(Task<T> task, Func<T, Ply<TResult>> next)
        {
            TaskAwaiter<T> awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                return next(awaiter.GetResult());
            }
            return TplPrimitives.Binder<TResult>.Await<TaskAwaiter<T>, T>(ref awaiter, new AwaitedStep<T, TResult>(awaiter, next));
        }

        internal sealed class AwaitedStep<T, TResult> : FSharpFunc<Unit, Ply<TResult>>
        {
            public TaskAwaiter<T> awaiter;
            public Func<T, Ply<TResult>> next;

            internal AwaitedStep(TaskAwaiter<T> awaiter, Func<T, Ply<TResult>> next)
            {
                this.awaiter = awaiter;
                this.next = next;
            }

            public override Ply<TResult> Invoke(Unit unitVar)
            {
                return next(awaiter.GetResult());
            }
        }

        internal sealed class PlyThunk<T> : FSharpFunc<Unit, Ply<T>>
        {
            public Func<Ply<T>> body;

            internal PlyThunk(Func<Ply<T>> body)
            {
                this.body = body;
            }

            public override Ply<T> Invoke(Unit unitVar)
            {
                return body();
            }
        }
    }
}
