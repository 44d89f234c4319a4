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
        public NetworkDriveInfo(string drive, string resourceUnc, Guid id)
        {
            this.Drive = drive;
            this.ResourceUnc = resourceUnc;
            this.Id = id;
        }

        public string Drive { get; }
        public string ResourceUnc { get; }
        public Guid Id { get; }

        /// <summary>
        /// The id under the name the web console reads.
        /// </summary>
        public Guid Guid => this.Id;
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
    /// <summary>
    /// The state of a drive the mapping manager lists: mapped from its setting, failed to map (the
    /// setting stays), mapped by something else on the machine, unmapped but still listed as a
    /// removal candidate (its setting is gone until the removal is undone), or removed.
    /// </summary>
    [Serializable]
    public abstract class NetworkDriveState
    {
        public static class Tags
        {
            public const int Mapped = 0;
            public const int MapFailed = 1;
            public const int MappedExternally = 2;
            public const int RemovalCandidate = 3;
            public const int Removed = 4;
            // A mapping or a removal in progress: states the mapped drives DTO builder reads, which no built
            // code makes.
            public const int Mapping = 5;
            public const int Removing = 6;
        }

        private static readonly NetworkDriveState _unique_MappedExternally = new _MappedExternally();
        private static readonly NetworkDriveState _unique_Removed = new _Removed();

        private NetworkDriveState()
        {
        }

        public abstract int Tag { get; }

        public static NetworkDriveState MappedExternally => _unique_MappedExternally;
        public static NetworkDriveState Removed => _unique_Removed;
        public static NetworkDriveState NewMapped(MappedDriveConfig config) => new Mapped(config);
        public static NetworkDriveState NewMapFailed(MappingError error, MappedDriveConfig config) => new MapFailed(error, config);
        public static NetworkDriveState NewRemovalCandidate(MappedDriveConfig config) => new RemovalCandidate(config);

        public bool IsMapped => this.Tag == Tags.Mapped;
        public bool IsMapFailed => this.Tag == Tags.MapFailed;
        public bool IsMappedExternally => this.Tag == Tags.MappedExternally;
        public bool IsRemovalCandidate => this.Tag == Tags.RemovalCandidate;
        public bool IsRemoved => this.Tag == Tags.Removed;

        /// <summary>
        /// Mapped on the machine, whoever mapped it: from its setting, by something else, or still
        /// mapped while it waits for removal.
        /// </summary>
        public bool IsMappedByAnyOrigin => this.IsMapped || this.IsMappedExternally || this.IsRemovalCandidate;

        [Serializable]
        internal sealed class _MappedExternally : NetworkDriveState
        {
            public override int Tag => Tags.MappedExternally;
        }

        [Serializable]
        internal sealed class _Removed : NetworkDriveState
        {
            public override int Tag => Tags.Removed;
        }

        [Serializable]
        public sealed class Mapped : NetworkDriveState
        {
            internal readonly MappedDriveConfig _config;

            internal Mapped(MappedDriveConfig config)
            {
                this._config = config;
            }

            public override int Tag => Tags.Mapped;
            public MappedDriveConfig config => this._config;
        }

        [Serializable]
        public sealed class MapFailed : NetworkDriveState
        {
            internal readonly MappingError _error;
            internal readonly MappedDriveConfig _config;

            internal MapFailed(MappingError error, MappedDriveConfig config)
            {
                this._error = error;
                this._config = config;
            }

            public override int Tag => Tags.MapFailed;
            public MappingError error => this._error;
            public MappedDriveConfig config => this._config;
        }

        [Serializable]
        public sealed class RemovalCandidate : NetworkDriveState
        {
            internal readonly MappedDriveConfig _config;

            internal RemovalCandidate(MappedDriveConfig config)
            {
                this._config = config;
            }

            public override int Tag => Tags.RemovalCandidate;
            public MappedDriveConfig config => this._config;
        }
    }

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
    /// <summary>
    /// A drive the mapping manager lists; the manager changes its state in place.
    /// </summary>
    [Serializable]
    public sealed class NetworkDrive
    {
        public NetworkDrive(NetworkDriveInfo info, NetworkDriveState state, DriveReachability reachability)
        {
            this.Info = info;
            this.State = state;
            this.Reachability = reachability;
        }

        public NetworkDriveInfo Info { get; }
        public NetworkDriveState State { get; set; }
        public DriveReachability Reachability { get; set; }

        /// <summary>
        /// The info, state and reachability under the names the web console reads.
        /// </summary>
        public NetworkDriveInfo DriveInfo => this.Info;
        public NetworkDriveState DriveState => this.State;
        public DriveReachability DriveReachability => this.Reachability;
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
