namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>The identifier check under the name the SQL Server dialect uses (see <see cref="IdentifierValidator"/>).</summary>
    public static class SqlValidator
    {
        public static void ValidateSqlIdentifier(string identifier, string what, bool required, bool refuseEdgeWhiteSpace, bool refuseControlCharacters,
            char[] forbiddenCharacters, (string open, string close)? forbiddenQuotes, bool allowEmpty, bool otherOption, int maxLength)
            => IdentifierValidator.ValidateQuotedIdentifier(identifier, what, required, refuseEdgeWhiteSpace, refuseControlCharacters, forbiddenCharacters, forbiddenQuotes, allowEmpty, otherOption, maxLength);
    }
}
