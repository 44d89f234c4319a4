/// <summary>
/// Reports that an element is defined more than once in a named section. The message ends with a
/// location, taken from either a sheet reader's current position or a description of an XML
/// reader's current node. The sheet constructor passes the quoted sheet name followed by ": " as
/// the element text.
/// </summary>
internal sealed class ImportException : System.Exception {
    public ImportException(ExcelSheetReader reader, string section) : base(BuildMessage(reader.CurrentPosition(), Morph.CSContracts.Util.StringUtil.InQuotes(reader.SheetName()) + ": ", section)) {
    }
    public ImportException(System.Xml.XmlReader reader, string element, string section) : base(BuildMessage(XmlReaderExtensions.DescribeNode(reader), element, section)) {
    }
    private static string BuildMessage(string location, string element, string section) {
        return string.Concat(Morph.CSContracts.Util.StringUtil.AppendIfNotEndsWith("\n Element \"" + element + "\" is defined multiple times in \"" + section, "\"", false) + "\" section.", System.Environment.NewLine, location, "\"");
    }
}
