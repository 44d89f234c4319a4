using System.Xml.Linq;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The chart view of a ReportTable. The chart itself is the table's analysis object
    /// (ReportTable.ActiveAnalysisObject, an AnalysisChart), which keeps its own settings; the view
    /// keeps where the legend stands on the page.
    /// </summary>
    public class ReportChartView : ReportViewBase
    {
        public ReportChartView(ReportTable reportTable)
            : base(reportTable)
        {
        }

        /// <summary>The chart the view shows (the table's analysis object).</summary>
        public Analysis.AnalysisChart Chart => this.AnalysisObject as Analysis.AnalysisChart;

        /// <summary>Where the legend stands on the page (the chart page and the legend panel read and set it).</summary>
        public ReportChartLegendLocation LegendLocation { get; set; }

        public override void Read(XElement data)
        {
            if (System.Enum.TryParse((string)data?.Attribute(nameof(LegendLocation)), out ReportChartLegendLocation location))
                this.LegendLocation = location;
        }

        public override XElement Save(string name)
        {
            return new XElement(name, new XAttribute(nameof(LegendLocation), this.LegendLocation));
        }
    }
}
