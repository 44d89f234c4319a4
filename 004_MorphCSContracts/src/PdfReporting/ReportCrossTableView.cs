using System.Xml.Linq;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The cross table view of a ReportTable. The cross table itself is the table's analysis object
    /// (ReportTable.ActiveAnalysisObject, an AnalysisCrossTable), which keeps its own settings, so the
    /// view reads nothing and saves an empty element.
    /// </summary>
    public class ReportCrossTableView : ReportViewBase
    {
        public ReportCrossTableView(ReportTable reportTable)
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
