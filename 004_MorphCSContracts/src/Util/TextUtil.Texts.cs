namespace Morph.CSContracts.Util;

public static partial class TextUtil
{
    /// <summary>
    /// Follows the quoted decimal separator for which no default thousand separator exists.
    /// </summary>
    private const string ThomNotSupported = " has no default thousand separator";

    /// <summary>
    /// The argument that message names.
    /// </summary>
    private const string ArgName = "decimalSeparator";

    private const string DecimalSepEqualsThomSepMsg = "The decimal separator and the thousand separator must differ.";

    /// <summary>
    /// Followed by the separator in double quotes.
    /// </summary>
    private const string UnsupportedDecimalSepMsg = "Unsupported decimal separator ";

    // Texts of the parse actions (ParseJsonAction, ParseXmlAction): property names their checks report, and the
    // pieces their documentation is put together from. A name ending in 1s takes one value ({0}); a name
    // starting with _ continues a sentence.

    public const string ColumnName = "Column name";

    public const string JsonPath = "JSON path";

    public const string Path = "Path";

    public const string ParseFrom = "Parse JSON from ";

    public const string ParseXmlFrom = "Parse XML from ";

    public const string From = " using the path ";

    public const string Applying = " applying ";

    public const string Undefined = "undefined";

    public const string ValuesPrefix = "path ";

    public const string ValuesSeparator = ", ";

    public const string Preserve1s_ValuesInColumn2 = " The new columns are named after the {0}.";

    public const string Preserve1s_XmlValuesInColumn2 = " The new columns are named after the {0}.";

    public const string DotSeparatedPath = "dot-separated path";

    public const string PropertyName = "property name";

    public const string ElementName = "element name";

    public const string ParentAndElementNameWithDot = "parent and element names joined by a dot";

    public const string XPath = "XPath";

    public const string Option_s_sFollowing1s = " The original column {0} is kept.";

    public const string SparseOrDenseParsing1s = " Parsing mode: {0}";

    public const string ParseTagsOfColumn1s = " The tags of column {0} are parsed.";

    public const string Following_json_properties_should_be_parsed = "The following JSON properties are parsed:";

    public const string Following_paths_should_be_parsed = "The following paths are parsed:";

    public const string ProhibitedDefault = "DTD processing (prohibited by default): ";

    public const string _DecimalSeparator = ". Decimal separator: ";

    public const string _ThousandSeparator = "; ";

    public const string _ValueTypesAutoText = ". Value types are detected automatically";

    public const string _ValueTypesAllText = ". All values are read as text";
}
