using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Whether the endpoints of an API environment may be edited: Enabled | Disabled.
    /// </summary>
    [Serializable]
    public sealed class EndpointEditing : IEquatable<EndpointEditing>, IStructuralEquatable, IComparable<EndpointEditing>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Enabled = 0;
            public const int Disabled = 1;
        }

        private static readonly string[] _names = { "Enabled", "Disabled" };

        internal readonly int _tag;

        private static readonly EndpointEditing _unique_Enabled = new EndpointEditing(Tags.Enabled);
        private static readonly EndpointEditing _unique_Disabled = new EndpointEditing(Tags.Disabled);

        private EndpointEditing(int tag)
        {
            this._tag = tag;
        }

        public int Tag => this._tag;

        public static EndpointEditing Enabled => _unique_Enabled;

        public static EndpointEditing Disabled => _unique_Disabled;

        public bool IsEnabled => this._tag == Tags.Enabled;

        public bool IsDisabled => this._tag == Tags.Disabled;

        public bool Equals(EndpointEditing other) => other is not null && other._tag == this._tag;

        public override bool Equals(object obj) => this.Equals(obj as EndpointEditing);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as EndpointEditing);

        public override int GetHashCode() => this._tag;

        public int GetHashCode(IEqualityComparer comparer) => this._tag;

        public int CompareTo(EndpointEditing other) => other is null ? 1 : this._tag.CompareTo(other._tag);

        public int CompareTo(object obj) => this.CompareTo(obj as EndpointEditing);

        public int CompareTo(object obj, IComparer comparer) => this.CompareTo(obj as EndpointEditing);

        public override string ToString() => _names[this._tag];
    }
}
