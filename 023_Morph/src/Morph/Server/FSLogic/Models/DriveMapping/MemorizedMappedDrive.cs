using System;
using System.Collections;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.DriveMapping
{
    /// <summary>
    /// How a memorized drive was left when the mapping manager saved its memo: mapped, or unmapped
    /// and waiting for removal (an F# union without fields).
    /// </summary>
    [Serializable]
    public sealed class MemorizedDriveState : IEquatable<MemorizedDriveState>, IStructuralEquatable
    {
        private MemorizedDriveState(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static MemorizedDriveState Mapped { get; } = new MemorizedDriveState(0);

        public static MemorizedDriveState RemovalCandidate { get; } = new MemorizedDriveState(1);

        public bool Equals(MemorizedDriveState other) => other is not null && this.Tag == other.Tag;

        public override bool Equals(object obj) => this.Equals(obj as MemorizedDriveState);

        public bool Equals(object other, IEqualityComparer comparer) => this.Equals(other as MemorizedDriveState);

        public override int GetHashCode() => this.Tag;

        public int GetHashCode(IEqualityComparer comparer) => this.Tag;

        public override string ToString() => this.Tag == 0 ? "Mapped" : "RemovalCandidate";
    }

    /// <summary>
    /// A drive the mapping manager remembers between runs: its letter, its UNC and its state. The
    /// memo is saved as one element per drive with the attributes Drive, ResourceUnc and State.
    /// </summary>
    [Serializable]
    public sealed class MemorizedMappedDrive
    {
        public MemorizedMappedDrive(string drive, string resourceUnc, MemorizedDriveState state)
        {
            this.Drive = drive;
            this.ResourceUnc = resourceUnc;
            this.State = state;
        }

        public string Drive { get; }

        public string ResourceUnc { get; }

        public MemorizedDriveState State { get; }

        public XElement ToXml(string name)
        {
            return new XElement(name,
                new XAttribute("Drive", this.Drive ?? string.Empty),
                new XAttribute("ResourceUnc", this.ResourceUnc ?? string.Empty),
                new XAttribute("State", this.State.ToString()));
        }

        public static MemorizedMappedDrive FromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            string state = (string)element.Attribute("State");
            return new MemorizedMappedDrive(
                (string)element.Attribute("Drive") ?? string.Empty,
                (string)element.Attribute("ResourceUnc") ?? string.Empty,
                string.Equals(state, "RemovalCandidate", StringComparison.Ordinal) ? MemorizedDriveState.RemovalCandidate : MemorizedDriveState.Mapped);
        }
    }

    /// <summary>
    /// Where the mapping manager's start stands: not started, in progress since a time, or ready
    /// (map, unmap and undo are refused as busy until it is ready).
    /// </summary>
    [Serializable]
    public sealed class MappingInitState : IEquatable<MappingInitState>, IStructuralEquatable
    {
        private MappingInitState(int tag, DateTime startedUtc)
        {
            this.Tag = tag;
            this.StartedUtc = startedUtc;
        }

        public int Tag { get; }

        /// <summary>
        /// When the start began; set for InProgress only.
        /// </summary>
        public DateTime StartedUtc { get; }

        public static MappingInitState NotStarted { get; } = new MappingInitState(0, default);

        public static MappingInitState NewInProgress(DateTime startedUtc) => new MappingInitState(1, startedUtc);

        public static MappingInitState Ready { get; } = new MappingInitState(2, default);

        public bool IsNotStarted => this.Tag == 0;

        public bool IsInProgress => this.Tag == 1;

        public bool IsReady => this.Tag == 2;

        public bool Equals(MappingInitState other) => other is not null && this.Tag == other.Tag && this.StartedUtc == other.StartedUtc;

        public override bool Equals(object obj) => this.Equals(obj as MappingInitState);

        public bool Equals(object other, IEqualityComparer comparer) => this.Equals(other as MappingInitState);

        public override int GetHashCode() => HashCode.Combine(this.Tag, this.StartedUtc);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();
    }
}
