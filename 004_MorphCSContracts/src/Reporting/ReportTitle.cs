namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A title element of a worksheet tab's report: PdfReporting's title element placed on a tab.
    /// </summary>
    public class ReportTitle : PdfReporting.ReportTitle, ReportObject
    {
        public Tab Tab { get; set; }

        public Project Project => Tab?.Project;
    }
}
