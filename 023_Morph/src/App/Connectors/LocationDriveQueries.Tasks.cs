using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Spaces;
using Ply;

namespace App.Connectors
{
    // The query tasks the location services run (TplPrimitives.runAsTask of each): the locations the
    // computer offers, the space list built from them, and the pointers to those in use.
    internal static partial class LocationDriveQueries
    {
        /// <summary>
        /// The drives of the machine, then every network drive the mapping manager keeps.
        /// </summary>
        internal sealed class PossibleComputerLocationsTask : FSharpFunc<Unit, Ply<IEnumerable<LocationBase>>>
        {
            private readonly LocationsServiceBase _this;
            private readonly CancellationToken ct;

            internal PossibleComputerLocationsTask(LocationsServiceBase _this, CancellationToken ct)
            {
                this._this = _this;
                this.ct = ct;
            }

            public override Ply<IEnumerable<LocationBase>> Invoke(Unit unitVar) => Await(Run());

            private async Task<IEnumerable<LocationBase>> Run()
            {
                var localDrives = await _this.driveMappingManager.GetLocalDrivesAsync(ct).ConfigureAwait(false);
                var networkDrives = _this.driveMappingManager.Items;
                return localDrives.Select(x => (LocationBase)new LocationLocalDrive(x.DriveLetter))
                    .Concat(networkDrives.Select(x => new LocationMappedDrive(x.Info.Drive, x.Info.ResourceUnc)))
                    .ToList();
            }
        }

        /// <summary>
        /// The public folder, then the computer locations.
        /// </summary>
        internal sealed class PossibleSpaceLocationsTask : FSharpFunc<Unit, Ply<IEnumerable<LocationBase>>>
        {
            private readonly SpaceLocationsService _this;
            private readonly CancellationToken ct;

            internal PossibleSpaceLocationsTask(SpaceLocationsService _this, CancellationToken ct)
            {
                this._this = _this;
                this.ct = ct;
            }

            public override Ply<IEnumerable<LocationBase>> Invoke(Unit unitVar) => Await(Run());

            private async Task<IEnumerable<LocationBase>> Run()
            {
                var computerLocations = await _this.GetPossibleComputerLocationsAsync(ct).ConfigureAwait(false);
                return ConcatWithPublicFolder(computerLocations).Result;
            }
        }

        /// <summary>
        /// A space open to all locations lists every possible location as used; a space limited to its
        /// saved list lists those as used and the other possible ones as not used. Sorted by drive.
        /// </summary>
        internal sealed class SpaceLocationItemsTask : FSharpFunc<Unit, Ply<List<ManageableLocationItem>>>
        {
            private readonly SpaceLocationsService _this;
            private readonly CancellationToken ct;

            internal SpaceLocationItemsTask(SpaceLocationsService _this, CancellationToken ct)
            {
                this._this = _this;
                this.ct = ct;
            }

            public override Ply<List<ManageableLocationItem>> Invoke(Unit unitVar) => Await(Run());

            private async Task<List<ManageableLocationItem>> Run()
            {
                var localDrives = await _this.driveMappingManager.GetLocalDrivesAsync(ct).ConfigureAwait(false);
                var possibleLocations = await _this.GetPossibleSpaceLocationsAsync(ct).ConfigureAwait(false);
                var storedLocations = _this.serverSpace.Locations;
                var result = new LinkedList<ManageableLocationItem>();
                if (storedLocations.LocationsRestrictions == LocationsRestrictions.AllLocations)
                {
                    CollectSpaceLocations(_this, result, localDrives, possibleLocations);
                }
                else
                {
                    CollectSpaceLocations(_this, result, localDrives, storedLocations);
                    EnumerateLocationsSafely(_this, result, localDrives, SetModule.OfSeq(storedLocations.Select(x => x.Id)), possibleLocations);
                }

                return result.OrderBy(x => GetDriveSortKey(x.Location)).ToList();
            }
        }

        internal sealed class SpaceActiveLocationsTask : FSharpFunc<Unit, Ply<List<LocationPointer>>>
        {
            private readonly SpaceLocationsService _this;
            private readonly CancellationToken ct;

            internal SpaceActiveLocationsTask(SpaceLocationsService _this, CancellationToken ct)
            {
                this._this = _this;
                this.ct = ct;
            }

            public override Ply<List<LocationPointer>> Invoke(Unit unitVar) => Await(Run());

            private async Task<List<LocationPointer>> Run()
            {
                var items = await _this.GetSpaceLocationItemsAsync(ct).ConfigureAwait(false);
                return ToLocationPointers(items).Result;
            }
        }

        internal sealed class ComputerActiveLocationsTask : FSharpFunc<Unit, Ply<List<LocationPointer>>>
        {
            private readonly ComputerLocationsService _this;
            private readonly CancellationToken ct;

            internal ComputerActiveLocationsTask(ComputerLocationsService _this, CancellationToken ct)
            {
                this._this = _this;
                this.ct = ct;
            }

            public override Ply<List<LocationPointer>> Invoke(Unit unitVar) => Await(Run());

            private async Task<List<LocationPointer>> Run()
            {
                var localDrives = await _this.driveMappingManager.GetLocalDrivesAsync(ct).ConfigureAwait(false);
                var possibleLocations = await _this.GetPossibleComputerLocationsAsync(ct).ConfigureAwait(false);
                return ComputerLocationPointers(_this, localDrives, possibleLocations).Result;
            }
        }

        private sealed class AwaitedResult<T> : FSharpFunc<Unit, Ply<T>>
        {
            private readonly TaskAwaiter<T> awaiter;

            internal AwaitedResult(TaskAwaiter<T> awaiter)
            {
                this.awaiter = awaiter;
            }

            public override Ply<T> Invoke(Unit unitVar) => new Ply<T>(awaiter.GetResult());
        }

        private static Ply<T> Await<T>(Task<T> task)
        {
            TaskAwaiter<T> awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                return new Ply<T>(awaiter.GetResult());
            }

            return TplPrimitives.Binder<T>.Await<TaskAwaiter<T>, T>(ref awaiter, new AwaitedResult<T>(awaiter));
        }
    }
}
