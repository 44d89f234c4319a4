using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A report element showing a chart of its tab, with or without its title and annotation and with its
    /// legend where LegendLocation says. Saved with the attributes showTitle, showAnnotation and
    /// legendLocation beside those of a ReportModelObject.
    /// </summary>
    public class ReportChart : ReportModelObject
    {
        public ReportChart()
        {
        }

        public ReportChart(Chart chart)
            : base(chart)
        {
        }

        public Chart Chart => ModelObject as Chart;

        public bool ShowTitle { get; set; }

        public bool ShowAnnotation { get; set; }

        public ReportChartLegendLocation LegendLocation { get; set; }

        public override void Read(XElement data)
        {
            base.Read(data);
            ShowTitle = XmlUtil.GetXAttributeBoolValue(data, "showTitle", false);
            ShowAnnotation = XmlUtil.GetXAttributeBoolValue(data, "showAnnotation", false);
            LegendLocation = XmlUtil.GetXAttributeEnumValue(data, "legendLocation", default(ReportChartLegendLocation));
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(
                XmlUtil.CreateAttribute("showTitle", ShowTitle),
                XmlUtil.CreateAttribute("showAnnotation", ShowAnnotation),
                XmlUtil.CreateAttribute("legendLocation", LegendLocation));
            return result;
        }
    }
}
