/*
 * Helpers for a locations service: they resolve a saved mapped or local drive against the drives
 * currently present, order locations, and turn candidate locations into manageable items or
 * pointers. Network lookups read the service's drive mapping manager, while local lookups take the
 * caller's snapshot of local drives. Space helpers append into a caller-owned linked list and
 * return a completed Ply with no value. In that list, mapLocation gets true when a location is
 * added without a stored-id check and false when it is added only because its id was not stored.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Spaces;
using Ply;

namespace App.Connectors
{
    internal static partial class LocationDriveQueries
    {
        /// <summary>
        /// Returns the first network drive whose drive and UNC both equal the mapped drive's
        /// values, using ordinal comparison, or None if no drive matches.
        /// </summary>
        internal static FSharpOption<NetworkDrive> FindNetworkDrive(LocationsServiceBase _this, LocationMappedDrive mappedDrive)
        {
            var networkDrives = _this.driveMappingManager.Items;
            return SeqModule.TryFind(
                FuncConvert.FromFunc<NetworkDrive, bool>(x =>
                    string.Equals(x.Info.Drive, mappedDrive.NetworkDrive)
                    && string.Equals(x.Info.ResourceUnc, mappedDrive.SharedResourceUnc)),
                networkDrives);
        }

        internal static FSharpOption<NetworkDriveState> FindNetworkDriveState(LocationsServiceBase _this, LocationMappedDrive mappedDrive)
        {
            var networkDrive = FindNetworkDrive(_this, mappedDrive);
            // An F# None option is represented as null, so this is the not-found case.
            if (networkDrive == null)
            {
                return null;
            }

            return FSharpOption<NetworkDriveState>.Some(networkDrive.Value.State);
        }

        /// <summary>
        /// Matches only on drive letter, with exact ordinal comparison, and returns the first match
        /// or None.
        /// </summary>
        internal static FSharpOption<LocalDriveInfo> FindLocalDrive(LocationLocalDrive localDrive, LocalDriveInfo[] localDrives)
        {
            return SeqModule.TryFind(
                FuncConvert.FromFunc<LocalDriveInfo, bool>(x => string.Equals(x.DriveLetter, localDrive.LocalDrive)),
                localDrives);
        }

        /// <summary>
        /// Puts the public folder location in front of the computer locations
        /// </summary>
        internal static Ply<IEnumerable<LocationBase>> ConcatWithPublicFolder(IEnumerable<LocationBase> computerLocations)
        {
            var fsharpLocations = new LocationBase[] {
                new LocationPublicFolder()
            };

            // The concatenation is lazy, so computerLocations is not enumerated until the result
            // is.
            return new Ply<IEnumerable<LocationBase>>(SeqModule.Concat<IEnumerable<LocationBase>, LocationBase>(new[]
            {
                fsharpLocations,
                computerLocations
            }));
        }

        /// <summary>
        /// Sort order: other cases key 1 come first, then local drives from 100 and network drives
        /// from 1000, ordered by first character; an empty drive string throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static int GetDriveSortKey(Location item)
        {
            if (item is Location.LocalDrive localCase)
            {
                // Example: local drive "C" gives 100 + 67 - 65 = 102.
                return 100 + localCase.localDrive.LocalDrive[0] - 'A';
            }

            if (item is Location.NetworkDrive networkCase)
            {
                // Example: network drive "Z" gives 1000 + 90 - 65 = 1025.
                return 1000 + networkCase.mappedDrive.NetworkDrive[0] - 'A';
            }

            return 1;
        }

        internal static Ply<Unit> CollectSpaceLocations(SpaceLocationsService _this, LinkedList<ManageableLocationItem> result, LocalDriveInfo[] localDrives, IEnumerable<LocationBase> possibleLocations)
        {
            // This query is lazy; mapLocation runs per item during the foreach, appending in input
            // order.
            var possibleMapped = from p in possibleLocations select _this.mapLocation(localDrives, true, p);
            foreach (var item in possibleMapped)
            {
                result.AddLast(item);
            }

            return TplPrimitives.zero;
        }

        internal static Ply<Unit> AddLocationIfNotStored(SpaceLocationsService _this, LinkedList<ManageableLocationItem> result, LocalDriveInfo[] localDrives,
            FSharpSet<string> storedLocationsIds,
            LocationBase possibleLocation)
        {
            // Ids already in the stored set are skipped, so stored locations are not listed twice.
            if (storedLocationsIds.Contains(possibleLocation.Id))
            {
                return TplPrimitives.zero;
            }

            result.AddLast(_this.mapLocation(localDrives, false, possibleLocation));
            return TplPrimitives.zero;
        }

        internal static Ply<Unit> LoopPossibleLocations(SpaceLocationsService _this, LinkedList<ManageableLocationItem> result, LocalDriveInfo[] localDrives,
            FSharpSet<string> storedLocationsIds,
            IEnumerator<LocationBase> enumerator)
        {
            while (enumerator.MoveNext())
            {
                // The returned Ply is discarded; AddLocationIfNotStored finishes its work before
                // returning the completed zero.
                AddLocationIfNotStored(_this, result, localDrives, storedLocationsIds, enumerator.Current);
            }

            return TplPrimitives.zero;
        }

        internal static Ply<Unit> EnumerateLocationsSafely(SpaceLocationsService _this, LinkedList<ManageableLocationItem> result, LocalDriveInfo[] localDrives,
            FSharpSet<string> storedLocationsIds,
            IEnumerable<LocationBase> possibleLocations)
        {
            var enumerator = possibleLocations.GetEnumerator();
            try
            {
                return LoopPossibleLocations(_this, result, localDrives, storedLocationsIds, enumerator);
            }
            finally
            {
                // Disposes the enumerator even when mapLocation throws partway through the loop.
                enumerator.Dispose();
            }
        }

        internal static Ply<List<LocationPointer>> ToLocationPointers(List<ManageableLocationItem> items)
        {
            // Drops disabled items and those whose availability is Missing.
            var visibleItems =
                from x in items
                where x.IsEnabled && !x.Availability.IsMissing
                select new LocationPointer(x.Location, x.Availability);

            return new Ply<List<LocationPointer>>(visibleItems.ToList());
        }

        internal static Ply<List<LocationPointer>> ComputerLocationPointers(ComputerLocationsService _this, LocalDriveInfo[] localDrives, IEnumerable<LocationBase> possibleLocations)
        {
            var result = from l in possibleLocations
                         select _this.mapLocation(localDrives, true, l);

            // Unlike ToLocationPointers, there is no IsEnabled filter here; only Missing locations
            // are dropped.
            var validSavedItems =
                from l in result
                where !l.Availability.IsMissing
                select new LocationPointer(l.Location, l.Availability);

            return new Ply<List<LocationPointer>>(validSavedItems.ToList());
        }
    }
}
