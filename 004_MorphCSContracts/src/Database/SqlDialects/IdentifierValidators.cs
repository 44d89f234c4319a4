using System;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>
    /// The check a dialect makes of a quoted identifier before it wraps it in its quotes: the dialects call it
    /// under several names with the same arguments (what is checked, for the message; whether a value is
    /// required; whether surrounding white space, and control characters, are refused; the characters refused;
    /// a pair of quote strings that must not appear; whether an empty name passes when none is required; one more
    /// option that is not checked here; and the longest length allowed, none when 0).
    /// </summary>
    public static class IdentifierValidator
    {
        public static void ValidateQuotedIdentifier(string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
            char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty, bool otherOption, int maxLength)
        {
            what = string.IsNullOrEmpty(what) ? "identifier" : what;
            if (identifier == null || (identifier.Length == 0 && (required || !allowEmpty)))
            {
                throw new ArgumentException($"The {what} name is empty.", nameof(identifier));
            }
            if (refuseEdgeWhiteSpace && identifier.Trim().Length != identifier.Length)
            {
                throw new ArgumentException($"The {what} name '{identifier}' begins or ends with white space.", nameof(identifier));
            }
            if (refuseControlCharacters && identifier.Any(char.IsControl))
            {
                throw new ArgumentException($"The {what} name '{identifier}' contains a control character.", nameof(identifier));
            }
            if (forbiddenCharacters != null)
            {
                var found = identifier.FirstOrDefault(c => Array.IndexOf(forbiddenCharacters, c) >= 0);
                if (found != default(char))
                {
                    throw new ArgumentException($"The {what} name '{identifier}' contains the character '{found}'.", nameof(identifier));
                }
            }
            if (forbiddenQuotes.HasValue
                && ((forbiddenQuotes.Value.open != null && identifier.Contains(forbiddenQuotes.Value.open))
                    || (forbiddenQuotes.Value.close != null && identifier.Contains(forbiddenQuotes.Value.close))))
            {
                throw new ArgumentException($"The {what} name '{identifier}' contains a quote.", nameof(identifier));
            }
            if (maxLength > 0 && identifier.Length > maxLength)
            {
                throw new ArgumentException($"The {what} name '{identifier}' is longer than {maxLength} characters.", nameof(identifier));
            }
        }
    }

    /// <summary>The identifier check under the name some dialects use (see <see cref="IdentifierValidator"/>).</summary>
    public static class SqlDialectValidator
    {
        public static void ValidateQuotedIdentifier(string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
            char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty, bool otherOption, int maxLength)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, allowEmpty, otherOption, maxLength);
    }

    /// <summary>The identifier check under the name some dialects use (see <see cref="IdentifierValidator"/>).</summary>
    public static class StdValidators
    {
        public static void ValidateQuoted(string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
            char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes = null)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, false, false, 0);
    }

    /// <summary>The identifier check under the name some dialects use (see <see cref="IdentifierValidator"/>).</summary>
    public static class StringHelper
    {
        public static void ValidateTextOrQuotedTextIdentifier(string identifier, string quote, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
            char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty, bool otherOption, int maxLength)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, "identifier", required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, allowEmpty, otherOption, maxLength);
    }

    /// <summary>The identifier check under the name some dialects use: a required name of the dialect.</summary>
    public static class Validators
    {
        public static void ValidateSqlIdentifier(string identifier, string dialectName, bool required)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, dialectName + " identifier", required, false, false, null, null, false, false, 0);
    }

    /// <summary>The plain argument check some dialects make of an identifier.</summary>
    public static class Ensure
    {
        public static void NotNullOrEmpty(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The value is empty.", nameof(value));
            }
        }
    }

    /// <summary>The identifier check as extension methods of the name, under the names some dialects use.</summary>
    public static class IdentifierValidationExtensions
    {
        public static void RequireValidIdentifier(this string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
            char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty, bool otherOption, int maxLength)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, allowEmpty, otherOption, maxLength);

        public static void ValidateCommonName(this string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, null, null, false, false, 0);
    }
}
