using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Whether a trigger fires (an F# union of two cases without fields).
    /// </summary>
    [Serializable]
    public sealed class TriggerSwitch : IEquatable<TriggerSwitch>
    {
        public static class Tags
        {
            public const int Enabled = 0;
            public const int Disabled = 1;
        }

        private TriggerSwitch(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static TriggerSwitch Enabled { get; } = new TriggerSwitch(Tags.Enabled);

        public static TriggerSwitch Disabled { get; } = new TriggerSwitch(Tags.Disabled);

        public bool IsEnabled => this.Tag == Tags.Enabled;

        public bool IsDisabled => this.Tag == Tags.Disabled;

        public bool Equals(TriggerSwitch other) => other is not null && other.Tag == this.Tag;

        public override bool Equals(object obj) => this.Equals(obj as TriggerSwitch);

        public override int GetHashCode() => this.Tag;

        public override string ToString() => this.IsEnabled ? "Enabled" : "Disabled";
    }
}
