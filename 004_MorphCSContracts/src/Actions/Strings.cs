namespace Morph.CSContracts
{
    /// <summary>
    /// Texts and default XML names of the typified-text collections and pairs (element "Item",
    /// pair items "Item1" and "Item2").
    /// </summary>
    public static partial class Strings
    {
        public const string Item = "Item";
        public const string Item1 = "Item1";
        public const string Item2 = "Item2";

        /// <summary>
        /// Separates the two items of a pair in its display name.
        /// </summary>
        public const string Dash = "-";

        /// <summary>
        /// Stands for the empty side of a pair in its display name.
        /// </summary>
        public const string DoubleQuote = "\"\"";

        // Column headers of a pair collection's documentation table.
        public const string Name = "Name";
        public const string Value = "Value";

        // Passed as the text that wraps a literal value when an item is written out.
        public const string And = "";
        public const string And1 = "";

        // "Define at most <count> <items> (<max> in total is allowed)".
        public const string DefineAtMost = "Define at most ";
        public const string InTotalIsAllowed = " (in total is allowed: ";
        public const string RightBracket = ")";
    }
}
