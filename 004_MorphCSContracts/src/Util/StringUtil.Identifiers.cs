using Morph.CSContracts.Database.SqlDialects;

namespace Morph.CSContracts.Util;

public static partial class StringUtil
{
    /// <summary>
    /// Throws when the text is no usable quoted identifier (see <see cref="IdentifierValidator"/>); with the
    /// name alone, only an empty name is refused.
    /// </summary>
    public static void ThrowIfNotQuotedIdentifier(string identifier)
        => IdentifierValidator.ValidateQuotedIdentifier(identifier, "identifier", true, false, false, null, null, false, false, 0);

    public static void ThrowIfNotQuotedIdentifier(string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
        char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty, bool otherOption, int maxLength)
        => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, allowEmpty, otherOption, maxLength);

    /// <summary>Throws when the text holds one of the characters refused (see <see cref="IdentifierValidator"/>).</summary>
    public static void CheckForInvalidCharacters(string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
        char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty)
        => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, allowEmpty, false, 0);
}
