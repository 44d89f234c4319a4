using System;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// One field of a trigger filter: its value and whether the filter applies it (IsChecked).
    /// </summary>
    [Serializable]
    public sealed class FilterOptionalStringValue : IEquatable<FilterOptionalStringValue>
    {
        internal readonly FSharpOption<string> rawValue;

        internal readonly bool isChecked;

        public FilterOptionalStringValue(FSharpOption<string> rawValue, bool isChecked)
        {
            this.rawValue = rawValue;
            this.isChecked = isChecked;
        }

        public FSharpOption<string> RawValue => this.rawValue;

        public bool IsChecked => this.isChecked;

        public bool Equals(FilterOptionalStringValue other) =>
            other is not null && other.isChecked == this.isChecked && Equals(other.rawValue, this.rawValue);

        public override bool Equals(object obj) => this.Equals(obj as FilterOptionalStringValue);

        public override int GetHashCode() => HashCode.Combine(this.isChecked, this.rawValue);
    }

    [Serializable]
    public sealed class FilterStringArrayValue : IEquatable<FilterStringArrayValue>
    {
        internal readonly string[] rawValue;

        internal readonly bool isChecked;

        public FilterStringArrayValue(string[] rawValue, bool isChecked)
        {
            this.rawValue = rawValue;
            this.isChecked = isChecked;
        }

        /// <summary>
        /// No values, not applied.
        /// </summary>
        public static FilterStringArrayValue None() => new FilterStringArrayValue(Array.Empty<string>(), false);

        public string[] RawValue => this.rawValue;

        public bool IsChecked => this.isChecked;

        public bool Equals(FilterStringArrayValue other) =>
            other is not null && other.isChecked == this.isChecked
            && (this.rawValue ?? Array.Empty<string>()).SequenceEqual(other.rawValue ?? Array.Empty<string>());

        public override bool Equals(object obj) => this.Equals(obj as FilterStringArrayValue);

        public override int GetHashCode() => HashCode.Combine(this.isChecked, this.rawValue?.Length ?? 0);
    }

    [Serializable]
    public sealed class FilterOptionalUInt64Value : IEquatable<FilterOptionalUInt64Value>
    {
        internal readonly FSharpOption<ulong> rawValue;

        internal readonly bool isChecked;

        public FilterOptionalUInt64Value(FSharpOption<ulong> rawValue, bool isChecked)
        {
            this.rawValue = rawValue;
            this.isChecked = isChecked;
        }

        public FSharpOption<ulong> RawValue => this.rawValue;

        public bool IsChecked => this.isChecked;

        public bool Equals(FilterOptionalUInt64Value other) =>
            other is not null && other.isChecked == this.isChecked && Equals(other.rawValue, this.rawValue);

        public override bool Equals(object obj) => this.Equals(obj as FilterOptionalUInt64Value);

        public override int GetHashCode() => HashCode.Combine(this.isChecked, this.rawValue);
    }

    /// <summary>
    /// A filter field of a union type that writes itself as XML (a read state, an attachment state ...).
    /// </summary>
    [Serializable]
    public sealed class FilterTValue<T> : IEquatable<FilterTValue<T>> where T : IHasToXml
    {
        internal readonly T rawValue;

        internal readonly bool isChecked;

        public FilterTValue(T rawValue, bool isChecked)
        {
            this.rawValue = rawValue;
            this.isChecked = isChecked;
        }

        public T RawValue => this.rawValue;

        public bool IsChecked => this.isChecked;

        public bool Equals(FilterTValue<T> other) =>
            other is not null && other.isChecked == this.isChecked && Equals(other.rawValue, this.rawValue);

        public override bool Equals(object obj) => this.Equals(obj as FilterTValue<T>);

        public override int GetHashCode() => HashCode.Combine(this.isChecked, this.rawValue);
    }
}
