namespace Morph.CSContracts.Actions
{
    public partial class ConvertDataTypesAction
    {
        /// <summary>
        /// The property names the settings are validated under.
        /// </summary>
        private static class PropertyDisplayNames
        {
            public const string DateTimeFormat = "Date/time format";

            public const string Value = "Value";
        }

        /// <summary>
        /// The XML element names Save writes and ReadOverride reads.
        /// </summary>
        private static class SerializationKeys
        {
            public const string Format = "Format";
        }

        private const string ColumnNamesIsEmpty = "No column to convert is selected.";

        /// <summary>
        /// Description and documentation texts.
        /// </summary>
        private const string convert = "Convert ";

        private const string andColumn = " and ";

        private const string andMore = " and ";

        private const string moreColumns = " more columns";

        private const string TextBdOfString = "Convert text to date/time, reading it in the format ";

        private const string TextBd = "Convert text to date/time, reading it in the format given by ";

        private const string textFormatPrefix = "(no format given)";

        private const string andFormat = ",";

        private const string AndConvertTo = ",";

        private const string ConvertTextToNumber = "Convert text to numbers with decimal ";

        private const string Using = "; ";

        private const string ToTextUsingFormat = "Convert to text, writing numbers in the format ";

        private const string ofNumbers = ",";

        private const string ReplaceEmptyValues = "Replace empty values with ";

        private const string ConvertFromTo = "Convert data types";

        private const string forColumns = " for the following ";

        private const string Column = "column";

        private const string pieces = ":";

        private const string ifConversionFails = "If a value cannot be converted, ";

        private const string BadParseFailEnum = "an error value takes its place";

        private const string BadParseKeepOriginalEnum = "the original value is kept";

        private const string BadParseHaltEnum = "the project run halts";

        private const string NothingBadParseEnum = "nothing is done";

        private const string dot = ".";
    }
}
