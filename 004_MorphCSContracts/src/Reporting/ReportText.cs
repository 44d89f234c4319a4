namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A text element of a worksheet tab's report: PdfReporting's text element placed on a tab.
    /// </summary>
    public class ReportText : PdfReporting.ReportText, ReportObject
    {
        public Tab Tab { get; set; }

        public Project Project => Tab?.Project;
    }
}
