using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DriveMapping;

namespace Morph.Server.FSLogic.Models.Spaces
{
    // The locations a space screen lists (F# unions and records, as the location services build them and
    // the web console reads them: Location.LocalDrive l with l.localDrive and l.localDriveInfo,
    // Location.NetworkDrive n with n.mappedDrive, n.mappedDriveState and n.LocationBase).

    /// <summary>
    /// A location with what the machine tells of it: PublicFolder | LocalDrive of the location and the
    /// local drive found for it | NetworkDrive of the location and the state of its mapping.
    /// </summary>
    [Serializable]
    public abstract class Location
    {
        private Location()
        {
        }

        /// <summary>
        /// The stored location this item stands for.
        /// </summary>
        public abstract LocationBase LocationBase { get; }

        public static Location NewPublicFolder(LocationPublicFolder publicFolder) => new PublicFolder(publicFolder);

        public static Location NewLocalDrive(LocationLocalDrive localDrive, FSharpOption<LocalDriveInfo> localDriveInfo) =>
            new LocalDrive(localDrive, localDriveInfo);

        public static Location NewNetworkDrive(LocationMappedDrive mappedDrive, FSharpOption<NetworkDriveState> mappedDriveState) =>
            new NetworkDrive(mappedDrive, mappedDriveState);

        [Serializable]
        public sealed class PublicFolder : Location
        {
            internal PublicFolder(LocationPublicFolder publicFolder)
            {
                this.publicFolder = publicFolder;
            }

            public LocationPublicFolder publicFolder { get; }

            public override LocationBase LocationBase => this.publicFolder;
        }

        [Serializable]
        public sealed class LocalDrive : Location
        {
            internal LocalDrive(LocationLocalDrive localDrive, FSharpOption<LocalDriveInfo> localDriveInfo)
            {
                this.localDrive = localDrive;
                this.localDriveInfo = localDriveInfo;
            }

            public LocationLocalDrive localDrive { get; }

            public FSharpOption<LocalDriveInfo> localDriveInfo { get; }

            public override LocationBase LocationBase => this.localDrive;
        }

        [Serializable]
        public sealed class NetworkDrive : Location
        {
            internal NetworkDrive(LocationMappedDrive mappedDrive, FSharpOption<NetworkDriveState> mappedDriveState)
            {
                this.mappedDrive = mappedDrive;
                this.mappedDriveState = mappedDriveState;
            }

            public LocationMappedDrive mappedDrive { get; }

            public FSharpOption<NetworkDriveState> mappedDriveState { get; }

            public override LocationBase LocationBase => this.mappedDrive;
        }
    }


    /// <summary>
    /// Whether a location can be reached: Availabile | Missing | NotApplicable (the public folder, never checked).
    /// </summary>
    [Serializable]
    public sealed class LocationAvailability
    {
        public static class Tags
        {
            public const int Availabile = 0;
            public const int Missing = 1;
            public const int NotApplicable = 2;
        }

        private LocationAvailability(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static LocationAvailability Availabile { get; } = new LocationAvailability(Tags.Availabile);

        public static LocationAvailability Missing { get; } = new LocationAvailability(Tags.Missing);

        public static LocationAvailability NotApplicable { get; } = new LocationAvailability(Tags.NotApplicable);

        public bool IsAvailabile => this.Tag == Tags.Availabile;

        public bool IsMissing => this.Tag == Tags.Missing;

        public bool IsNotApplicable => this.Tag == Tags.NotApplicable;
    }

    /// <summary>
    /// One row of a space's locations screen: the location, whether it can be reached, whether the space
    /// uses it, and its id (the handle the screen sends back).
    /// </summary>
    [Serializable]
    public sealed class ManageableLocationItem
    {
        public ManageableLocationItem(Location location, LocationAvailability availability, bool isEnabled, string id)
        {
            this.Location = location;
            this.Availability = availability;
            this.IsEnabled = isEnabled;
            this.Id = id;
        }

        public Location Location { get; }

        public LocationAvailability Availability { get; }

        public bool IsEnabled { get; }

        public string Id { get; }
    }

    /// <summary>
    /// A location a space or the computer may use now, with its availability.
    /// </summary>
    [Serializable]
    public sealed class LocationPointer
    {
        public LocationPointer(Location location, LocationAvailability availability)
        {
            this.Location = location;
            this.Availability = availability;
        }

        public Location Location { get; }

        public LocationAvailability Availability { get; }
    }
}
