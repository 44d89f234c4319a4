using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The cross table view of a ReportTable. The cross table itself is the table's analysis object
    /// (ReportTable.ActiveAnalysisObject, an AnalysisCrossTable), which keeps its own settings; the
    /// view keeps the widths the report's grid gives its columns: one per row field (RowsColumns) and
    /// one for all metric columns (MetricColumnWidth, 0: the cross table's own).
    /// </summary>
    public class ReportCrossTableView : ReportViewBase
    {
        public ReportCrossTableView(ReportTable reportTable)
            : base(reportTable)
        {
        }

        /// <summary>The cross table the view shows (the table's analysis object).</summary>
        public Analysis.AnalysisCrossTable CrossTable => this.AnalysisObject as Analysis.AnalysisCrossTable;

        public ColumnCollection RowsColumns { get; set; } = new ColumnCollection();

        public int MetricColumnWidth { get; set; }

        public override void Read(XElement data)
        {
            if (data.Element("rowscolumns") != null)
            {
                this.RowsColumns.Read(data.Element("rowscolumns"));
            }
            this.MetricColumnWidth = XmlUtil.GetXAttributeIntValue(data, "metricColumnWidth", 0);
        }

        public override XElement Save(string name)
        {
            XElement a = new XElement(name, this.RowsColumns.Save("rowscolumns"));
            if (this.MetricColumnWidth != 0)
            {
                a.Add(new XAttribute("metricColumnWidth", this.MetricColumnWidth));
            }
            return a;
        }
    }
}
