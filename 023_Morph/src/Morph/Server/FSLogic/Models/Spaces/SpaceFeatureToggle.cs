using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Whether a space feature is on: Enabled (tag 0) or Disabled (tag 1). Compares by case, as
    /// F# compares a union; prints its case name.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class SpaceFeatureToggle : IEquatable<SpaceFeatureToggle>, System.Collections.IStructuralEquatable
    {
        public static class Tags
        {
            public const int Enabled = 0;
            public const int Disabled = 1;
        }

        private readonly int tag;

        private SpaceFeatureToggle(int tag)
        {
            this.tag = tag;
        }

        public static SpaceFeatureToggle Enabled { get; } = new SpaceFeatureToggle(Tags.Enabled);

        public static SpaceFeatureToggle Disabled { get; } = new SpaceFeatureToggle(Tags.Disabled);

        public int Tag => tag;

        public bool IsEnabled => tag == Tags.Enabled;

        public bool IsDisabled => tag == Tags.Disabled;
        /// <summary>Switched off: the name the web automation feature state reads (a switched feature with no module is disabled).</summary>
        internal bool IsSwitched => IsDisabled;

        public static SpaceFeatureToggle FromBool(bool enabled) => enabled ? Enabled : Disabled;

        public bool Equals(SpaceFeatureToggle other) => other is not null && other.tag == tag;

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => Equals(obj as SpaceFeatureToggle);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => tag;

        public override bool Equals(object obj) => Equals(obj as SpaceFeatureToggle);

        public override int GetHashCode() => tag;

        public override string ToString() => IsEnabled ? "Enabled" : "Disabled";
    }
}
