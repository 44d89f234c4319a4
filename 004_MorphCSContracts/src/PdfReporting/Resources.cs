namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// Texts of the report elements: the text a new report text starts with, and the name and
    /// starting text of a report title.
    /// </summary>
    public static partial class Resources
    {
        public static string StandardTextWrite => "Write your text here";
        public static string ReportTitle => "Report title";
        public static string prop_Report => "Report";
    }
}
