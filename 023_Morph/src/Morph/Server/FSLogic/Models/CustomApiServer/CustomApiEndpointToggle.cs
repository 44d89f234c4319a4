using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Whether a custom API or OData endpoint answers requests: Enabled | Disabled. Stored as the
    /// text "Enabled" or "Disabled".
    /// </summary>
    [Serializable]
    public sealed class CustomApiEndpointToggle : IEquatable<CustomApiEndpointToggle>, IStructuralEquatable, IComparable<CustomApiEndpointToggle>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Enabled = 0;
            public const int Disabled = 1;
        }

        internal readonly int _tag;

        private static readonly CustomApiEndpointToggle _unique_Enabled = new CustomApiEndpointToggle(Tags.Enabled);
        private static readonly CustomApiEndpointToggle _unique_Disabled = new CustomApiEndpointToggle(Tags.Disabled);

        private CustomApiEndpointToggle(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static CustomApiEndpointToggle Enabled => _unique_Enabled;

        public static CustomApiEndpointToggle Disabled => _unique_Disabled;

        public bool IsEnabled => this._tag == Tags.Enabled;

        public bool IsDisabled => this._tag == Tags.Disabled;

        /// <summary>Reads the stored text "Enabled" or "Disabled".</summary>
        public static CustomApiEndpointToggle FromString(string value) =>
            value switch
            {
                "Enabled" => Enabled,
                "Disabled" => Disabled,
                _ => throw new FormatException("Unknown endpoint state " + value),
            };

        public bool Equals(CustomApiEndpointToggle other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as CustomApiEndpointToggle);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as CustomApiEndpointToggle);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(CustomApiEndpointToggle other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as CustomApiEndpointToggle);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as CustomApiEndpointToggle);

        public override string ToString() => this.IsEnabled ? "Enabled" : "Disabled";
    }
}
