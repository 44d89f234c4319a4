using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic.Models.DriveMapping
{
    // The network drives a computing agent's drive mapping manager keeps, as the web console reads
    // them (F# records and unions; case fields keep their F# names, config, error and since).

    /// <summary>
    /// A drive letter, the share it is mapped to and the id of this mapping record.
    /// </summary>
    [Serializable]
    public sealed class NetworkDriveInfo
    {
        public NetworkDriveInfo(string drive, string resourceUnc, Guid guid)
        {
            this.Drive = drive;
            this.ResourceUnc = resourceUnc;
            this.Guid = guid;
        }

        public string Drive { get; }
        public string ResourceUnc { get; }
        public Guid Guid { get; }
    }

    /// <summary>
    /// Why a drive could not be mapped.
    /// </summary>
    [Serializable]
    public sealed class MappingError
    {
        public MappingError(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// Where a mapping stands: Mapping | Mapped of its config | MapFailed of the error and its config |
    /// RemovalCandidate of its config (unmapped, can still be restored) | Removing.
    /// </summary>
    [Serializable]
    public abstract class NetworkDriveState
    {
        public static class Tags
        {
            public const int Mapping = 0;
            public const int Mapped = 1;
            public const int MapFailed = 2;
            public const int RemovalCandidate = 3;
            public const int Removing = 4;
        }

        private static readonly NetworkDriveState _unique_Mapping = new _Mapping();
        private static readonly NetworkDriveState _unique_Removing = new _Removing();

        private NetworkDriveState()
        {
        }

        public abstract int Tag { get; }

        public static NetworkDriveState Mapping => _unique_Mapping;
        public static NetworkDriveState Removing => _unique_Removing;
        public static NetworkDriveState NewMapped(MappedDriveConfig config) => new Mapped(config);
        public static NetworkDriveState NewMapFailed(MappingError error, MappedDriveConfig config) => new MapFailed(error, config);
        public static NetworkDriveState NewRemovalCandidate(MappedDriveConfig config) => new RemovalCandidate(config);

        public bool IsMapping => this.Tag == Tags.Mapping;
        public bool IsMapped => this.Tag == Tags.Mapped;
        public bool IsMapFailed => this.Tag == Tags.MapFailed;
        public bool IsRemovalCandidate => this.Tag == Tags.RemovalCandidate;
        public bool IsRemoving => this.Tag == Tags.Removing;

        [Serializable]
        internal sealed class _Mapping : NetworkDriveState
        {
            public override int Tag => Tags.Mapping;
        }

        [Serializable]
        internal sealed class _Removing : NetworkDriveState
        {
            public override int Tag => Tags.Removing;
        }

        [Serializable]
        public sealed class Mapped : NetworkDriveState
        {
            internal Mapped(MappedDriveConfig config)
            {
                this.config = config;
            }

            public override int Tag => Tags.Mapped;
            public MappedDriveConfig config { get; }
        }

        [Serializable]
        public sealed class MapFailed : NetworkDriveState
        {
            internal MapFailed(MappingError error, MappedDriveConfig config)
            {
                this.error = error;
                this.config = config;
            }

            public override int Tag => Tags.MapFailed;
            public MappingError error { get; }
            public MappedDriveConfig config { get; }
        }

        [Serializable]
        public sealed class RemovalCandidate : NetworkDriveState
        {
            internal RemovalCandidate(MappedDriveConfig config)
            {
                this.config = config;
            }

            public override int Tag => Tags.RemovalCandidate;
            public MappedDriveConfig config { get; }
        }
    }

    /// <summary>
    /// Whether the share answers: Unknown | Reachable | Unreachable since a time.
    /// </summary>
    [Serializable]
    public abstract class DriveReachability
    {
        public static class Tags
        {
            public const int Unknown = 0;
            public const int Reachable = 1;
            public const int Unreachable = 2;
        }

        private static readonly DriveReachability _unique_Unknown = new _Unknown();
        private static readonly DriveReachability _unique_Reachable = new _Reachable();

        private DriveReachability()
        {
        }

        public abstract int Tag { get; }

        public static DriveReachability Unknown => _unique_Unknown;
        public static DriveReachability Reachable => _unique_Reachable;
        public static DriveReachability NewUnreachable(DateTime since) => new Unreachable(since);

        public bool IsUnknown => this.Tag == Tags.Unknown;
        public bool IsReachable => this.Tag == Tags.Reachable;
        public bool IsUnreachable => this.Tag == Tags.Unreachable;

        [Serializable]
        internal sealed class _Unknown : DriveReachability
        {
            public override int Tag => Tags.Unknown;
        }

        [Serializable]
        internal sealed class _Reachable : DriveReachability
        {
            public override int Tag => Tags.Reachable;
        }

        [Serializable]
        public sealed class Unreachable : DriveReachability
        {
            internal Unreachable(DateTime since)
            {
                this.since = since;
            }

            public override int Tag => Tags.Unreachable;
            public DateTime since { get; }
        }
    }

    /// <summary>
    /// One network drive of an agent: what is mapped, where the mapping stands, whether it answers.
    /// </summary>
    [Serializable]
    public sealed class NetworkDrive
    {
        public NetworkDrive(NetworkDriveInfo driveInfo, NetworkDriveState driveState, DriveReachability driveReachability)
        {
            this.DriveInfo = driveInfo;
            this.DriveState = driveState;
            this.DriveReachability = driveReachability;
        }

        public NetworkDriveInfo DriveInfo { get; }
        public NetworkDriveState DriveState { get; }
        public DriveReachability DriveReachability { get; }
    }

    /// <summary>
    /// Maps a drive letter to a share with the given authentication. The fourth field is an optional
    /// text the web console passes as None; no caller reads it.
    /// </summary>
    [Serializable]
    public sealed class MapDriveRequest
    {
        public MapDriveRequest(string drive, string resourceUnc, NetworkDriveAuthentication authentication, FSharpOption<string> label)
        {
            this.Drive = drive;
            this.ResourceUnc = resourceUnc;
            this.Authentication = authentication;
            this.Label = label;
        }

        public string Drive { get; }
        public string ResourceUnc { get; }
        public NetworkDriveAuthentication Authentication { get; }
        public FSharpOption<string> Label { get; }
    }

    /// <summary>
    /// Unmaps the mapping record with this id on this drive.
    /// </summary>
    [Serializable]
    public sealed class UnMapDriveRequest
    {
        public UnMapDriveRequest(Guid id, string drive)
        {
            this.Id = id;
            this.Drive = drive;
        }

        public Guid Id { get; }
        public string Drive { get; }
    }

    /// <summary>
    /// Restores an unmapped drive (a removal candidate) by its record id and drive.
    /// </summary>
    [Serializable]
    public sealed class UndoDriveRemovalRequest
    {
        public UndoDriveRemovalRequest(Guid id, string drive)
        {
            this.Id = id;
            this.Drive = drive;
        }

        public Guid Id { get; }
        public string Drive { get; }
    }

    /// <summary>
    /// A local drive of the agent's machine that a network drive could be mapped over.
    /// </summary>
    [Serializable]
    public sealed class LocalDriveInfo
    {
        public LocalDriveInfo(string driveLetter, string driveName, string volumeLabel)
        {
            this.DriveLetter = driveLetter;
            this.DriveName = driveName;
            this.VolumeLabel = volumeLabel;
        }

        public string DriveLetter { get; }
        public string DriveName { get; }
        public string VolumeLabel { get; }
    }
}
