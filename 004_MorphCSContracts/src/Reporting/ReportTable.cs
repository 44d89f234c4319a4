using System.Xml.Linq;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A report element showing a table of its tab, with or without its title and annotation, and the totals
    /// row (the label and one column total per column). Saved with the attributes showTitle,
    /// showAnnotation and totalsLabel and the child columntotals beside those of a ReportModelObject, as a
    /// PdfReporting report table saves them.
    /// </summary>
    public class ReportTable : ReportModelObject
    {
        public ReportTable()
        {
        }

        public ReportTable(Table table)
            : base(table)
        {
        }

        public Table Table => ModelObject as Table;

        public bool ShowTitle { get; set; }

        public bool ShowAnnotation { get; set; }

        public string TotalsLabel { get; set; } = string.Empty;

        public ColumnTotalCollection ColumnTotals { get; set; } = new ColumnTotalCollection();

        public override void Read(XElement data)
        {
            base.Read(data);
            ShowTitle = XmlUtil.GetXAttributeBoolValue(data, "showTitle", false);
            ShowAnnotation = XmlUtil.GetXAttributeBoolValue(data, "showAnnotation", false);
            TotalsLabel = XmlUtil.GetXAttributeValue(data, "totalsLabel");
            ColumnTotals.Read(data.Element("columntotals"));
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(
                XmlUtil.CreateAttribute("showTitle", ShowTitle),
                XmlUtil.CreateAttribute("showAnnotation", ShowAnnotation));
            XmlUtil.AddStringAttributeIfNotEmpty(result, "totalsLabel", TotalsLabel);
            result.Add(ColumnTotals.Save("columntotals"));
            return result;
        }
    }
}
