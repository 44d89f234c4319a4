using System.Xml.Linq;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The chart view of a ReportTable. The chart itself is the table's analysis object
    /// (ReportTable.ActiveAnalysisObject, an AnalysisChart), which keeps its own settings, so the
    /// view reads nothing and saves an empty element.
    /// </summary>
    public class ReportChartView : ReportViewBase
    {
        public ReportChartView(ReportTable reportTable)
            : base(reportTable)
        {
        }

        public override void Read(XElement data)
        {
        }

        public override XElement Save(string name)
        {
            return new XElement(name);
        }
    }
}
