using System;
using System.Globalization;
using System.Numerics;

using App.Connectors;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// The prefix that tells which kind of thing an id names ("usr" in "usr_..."), an F# single-case union.
    /// </summary>
    [Serializable]
    public sealed class IdNotation : IEquatable<IdNotation>
    {
        private IdNotation(string item)
        {
            this.Item = item;
        }

        public string Item { get; }

        public static IdNotation NewIdNotation(string item) => new IdNotation(item);

        public bool Equals(IdNotation other) => other is not null && string.Equals(this.Item, other.Item, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as IdNotation);

        public override int GetHashCode() => this.Item == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Item);

        public override string ToString() => this.Item;
    }

    /// <summary>
    /// The notations of the ids the server makes (the values stand in App.Connectors.IdNotationRegistry).
    /// </summary>
    public static class IdNotationConstants
    {
        public static IdNotation api_environment_id => IdNotationRegistry.AsenvNotation;
        public static IdNotation document_version_id => IdNotationRegistry.VerNotation;
        public static IdNotation user_id => IdNotationRegistry.UsrNotation;
        public static IdNotation user_session_id => IdNotationRegistry.UsesNotation;
        public static IdNotation user_login_id => IdNotationRegistry.UlgnNotation;
        public static IdNotation identity_provider_id => IdNotationRegistry.IdpNotation;
        public static IdNotation user_group_id => IdNotationRegistry.UgpNotation;
        public static IdNotation role_id => IdNotationRegistry.RlNotation;
        public static IdNotation role_assignment_id => IdNotationRegistry.RlaNotation;
    }

    /// <summary>
    /// Makes and checks ids of the form "&lt;notation&gt;_&lt;32 hex digits&gt;".
    /// </summary>
    public static class IdNotationGenerator
    {
        public static string GenerateId(IdNotation notation) => notation.Item + "_" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Whether <paramref name="value"/> is an id of the given notation (the prefix compared without
        /// regard to case), and the id in lower case.
        /// </summary>
        public static Tuple<bool, string> Normalize(string value, IdNotation notation)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Tuple.Create(false, value);
            }

            var normalized = value.Trim().ToLowerInvariant();
            var prefix = notation.Item.ToLowerInvariant() + "_";
            var isValid = normalized.Length > prefix.Length && normalized.StartsWith(prefix, StringComparison.Ordinal);
            return Tuple.Create(isValid, normalized);
        }
    }

    /// <summary>
    /// Base-36 digits (0-9, a-z) for short ids; the values are set by App.Connectors.IdNotationRegistry.
    /// </summary>
    internal static class Base36
    {
        internal static BigInteger radix = new BigInteger(36ul);

        internal static string Chars36Lower = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToLower(CultureInfo.InvariantCulture);
    }
}
