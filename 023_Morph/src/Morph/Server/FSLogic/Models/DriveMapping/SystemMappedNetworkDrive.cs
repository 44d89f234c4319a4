using System;

namespace Morph.Server.FSLogic.Models.DriveMapping
{
    /// <summary>
    /// A network drive the system of a computing agent reports as mapped: its drive as the system
    /// names it and the UNC path of the share.
    /// </summary>
    [Serializable]
    public sealed class SystemMappedNetworkDrive : IEquatable<SystemMappedNetworkDrive>
    {
        public SystemMappedNetworkDrive(string drive, string resourceUnc)
        {
            Drive = drive;
            ResourceUnc = resourceUnc;
        }

        public string Drive { get; }

        public string ResourceUnc { get; }

        public bool Equals(SystemMappedNetworkDrive other) =>
            other is not null && string.Equals(Drive, other.Drive) && string.Equals(ResourceUnc, other.ResourceUnc);

        public override bool Equals(object obj) => Equals(obj as SystemMappedNetworkDrive);

        public override int GetHashCode() => HashCode.Combine(Drive, ResourceUnc);

        public override string ToString() => $"{Drive} {ResourceUnc}";
    }
}
