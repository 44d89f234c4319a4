using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The name a user account signs in with (an F# single-value wrapper). Names compare without regard
    /// to case, through <see cref="NormalizedValue"/>.
    /// </summary>
    [Serializable]
    public sealed class UserName : IEquatable<UserName>, IComparable<UserName>, IComparable, System.Collections.IStructuralEquatable, System.Collections.IStructuralComparable
    {
        internal readonly string _value;

        private UserName(string value)
        {
            this._value = value;
        }

        public static UserName FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("User name can't be empty", nameof(value));
            }

            return new UserName(value.Trim());
        }

        public string AsString() => this._value;

        public string NormalizedValue => this._value.ToLowerInvariant();

        public string AsNormalized() => this.NormalizedValue;

        /// <summary>
        /// A user name may not start with an at sign (@) nor hold a space, a quote, a double quote, a pipe, a
        /// comma, a semicolon, a tab or a tilde (as the account commands tell the user who tries one).
        /// </summary>
        public bool HasRestrictedCharactersOrWrong() =>
            string.IsNullOrWhiteSpace(this._value) || this._value.StartsWith('@') || this._value.IndexOfAny(new[] { ' ', '\'', '"', '|', ',', ';', '\t', '~' }) >= 0;

        public bool Equals(UserName other) => other is not null && string.Equals(this.NormalizedValue, other.NormalizedValue, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as UserName);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this.NormalizedValue);

        public int CompareTo(UserName other) => other is null ? 1 : string.CompareOrdinal(this.NormalizedValue, other.NormalizedValue);

        public int CompareTo(object obj) => this.CompareTo(obj as UserName);

        public int CompareTo(object obj, System.Collections.IComparer comparer) => this.CompareTo(obj as UserName);

        public bool Equals(object obj, System.Collections.IEqualityComparer comparer) => this.Equals(obj as UserName);

        public int GetHashCode(System.Collections.IEqualityComparer comparer) => this.GetHashCode();

        public override string ToString() => this._value;
    }
}
