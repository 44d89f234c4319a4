using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The id an identity provider gives a user or group object, known for certain (object GUID, subject claim).
    /// </summary>
    [Serializable]
    public sealed class StrictIdPObjectId : IEquatable<StrictIdPObjectId>, IComparable<StrictIdPObjectId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public StrictIdPObjectId(string _value)
        {
            this._value = _value;
        }

        public string _value { get; }

        public static StrictIdPObjectId FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("StrictIdPObjectId can't be empty", nameof(value));
            }

            return new StrictIdPObjectId(value);
        }

        /// <summary>None for an empty or blank value.</summary>
        public static FSharpOption<StrictIdPObjectId> FromStringAsOption(string value) =>
            string.IsNullOrWhiteSpace(value) ? FSharpOption<StrictIdPObjectId>.None : FSharpOption<StrictIdPObjectId>.Some(new StrictIdPObjectId(value));

        /// <summary>The value as the identities database stores it.</summary>
        public string AsDbString => this._value;

        public bool Equals(StrictIdPObjectId other) => other is not null && string.Equals(this._value, other._value, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as StrictIdPObjectId);

        public override int GetHashCode() => this._value == null ? 0 : StringComparer.Ordinal.GetHashCode(this._value);

        public int CompareTo(StrictIdPObjectId other) => other is null ? 1 : string.CompareOrdinal(this._value, other._value);

        public int CompareTo(object obj) => this.CompareTo(obj as StrictIdPObjectId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as StrictIdPObjectId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as StrictIdPObjectId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._value;
    }

    /// <summary>
    /// The id of a user at an identity provider known only by a name that is resolved to the strict id at the first sign-in (a fully qualified account name or SID).
    /// </summary>
    [Serializable]
    public sealed class DeferredIdPObjectId : IEquatable<DeferredIdPObjectId>, IComparable<DeferredIdPObjectId>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        public DeferredIdPObjectId(string _value)
        {
            this._value = _value;
        }

        public string _value { get; }

        public static DeferredIdPObjectId FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("DeferredIdPObjectId can't be empty", nameof(value));
            }

            return new DeferredIdPObjectId(value);
        }

        /// <summary>None for an empty or blank value.</summary>
        public static FSharpOption<DeferredIdPObjectId> FromStringAsOption(string value) =>
            string.IsNullOrWhiteSpace(value) ? FSharpOption<DeferredIdPObjectId>.None : FSharpOption<DeferredIdPObjectId>.Some(new DeferredIdPObjectId(value));

        /// <summary>The value as the identities database stores it.</summary>
        public string AsDbString => this._value;

        public bool Equals(DeferredIdPObjectId other) => other is not null && string.Equals(this._value, other._value, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as DeferredIdPObjectId);

        public override int GetHashCode() => this._value == null ? 0 : StringComparer.Ordinal.GetHashCode(this._value);

        public int CompareTo(DeferredIdPObjectId other) => other is null ? 1 : string.CompareOrdinal(this._value, other._value);

        public int CompareTo(object obj) => this.CompareTo(obj as DeferredIdPObjectId);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as DeferredIdPObjectId);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as DeferredIdPObjectId);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._value;
    }
}
