/// <summary>
/// Element names of the SpreadsheetML shared strings part (ECMA-376 Part 1, 18.4) and the texts of
/// the errors its readers raise.
/// </summary>
internal static class XmlConstants
{
    /// <summary>The shared string table root (sst).</summary>
    public const string SharedStringsTableElementName = "sst";

    /// <summary>A string item of the table (si).</summary>
    public const string SharedStringsTableEntryElementName = "si";

    /// <summary>A text element (t).</summary>
    public const string Element_Text = "t";

    /// <summary>A rich text run (r), whose text is its t child.</summary>
    public const string Element_Date = "r";

    /// <summary>A phonetic run (rPh): its text is not part of the value.</summary>
    public const string Element_Root = "rPh";

    /// <summary>The phonetic properties (phoneticPr).</summary>
    public const string Element_WhiteSpace = "phoneticPr";

    public const string Function_ConcatenateValues = "ConcatenateValues";

    public const string Error_Reader_NotAtElement = "The reader is not at an element";

    public const string Error_EmptyDocument = "The element ends before any content";

    public const string Error_WasNotOnStartElement = "The element was not closed where expected";
}
