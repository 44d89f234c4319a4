using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The total of one column of a report table: the aggregation chosen for it and the result the
    /// last run computed (Totals.Calculate). Only the column name and the aggregation are saved.
    /// </summary>
    public class ColumnTotal : IXmlPersistable
    {
        public ColumnTotal()
        {
        }

        public ColumnTotal(string columnName, Aggregation aggregation)
        {
            this.ColumnName = columnName;
            this.Aggregation = aggregation;
        }

        public string ColumnName { get; set; } = string.Empty;

        public Aggregation Aggregation { get; set; }

        /// <summary>
        /// Nothing until a run computes it.
        /// </summary>
        public Cell Result { get; set; } = Cell.Nothing;

        public void Read(XElement data)
        {
            this.ColumnName = XmlUtil.GetXAttributeValue(data, "columnName");
            this.Aggregation = XmlUtil.GetXAttributeEnumValue(data, "aggregation", Aggregation.None);
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("columnName", this.ColumnName),
                XmlUtil.CreateAttribute("aggregation", this.Aggregation));
        }
    }
}
