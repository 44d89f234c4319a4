/*
 * Describes one chart series: the data column it plots, how its values are aggregated, and its
 * color, style and plot size. Read and Save round-trip those five values as XML attributes. Id,
 * IsMissing and the owning ChartCore stay in memory only, and Read keeps the Id generated at
 * construction. Clone copies every setting including Id but not the owner, which SeriesCollection
 * assigns when the copy is inserted into a collection that has one.
 */
using Morph.CSContracts.Colors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Xml.Linq;

namespace Morph.CSContracts.Charting
{
    public class Series : IXmlPersistable
    {
        #region fields
        private string columnName = string.Empty;
        private SeriesStyle style = SeriesStyle.Bar;
        private ColorStruct color = KnownColors.Transparent;
        private SeriesPlotSize size = SeriesPlotSize.Medium;
        private SeriesAggregation aggregation;
        private ChartCore chartCore;
        private bool isMissing;
        /// <summary>
        /// Each instance gets a fresh Guid here; Clone copies it, so a clone and its source share
        /// one Id.
        /// </summary>
        private Guid id = Guid.NewGuid();
        #endregion
        public Series()
        { }
        public Series(string columnName)
        {
            ColumnName = columnName;
        }

        //props
        public string ColumnName
        {
            get
            {
                return columnName;
            }
            set
            {
                columnName = value;
            }
        }
        public SeriesStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
            }
        }
        public ColorStruct Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        public SeriesPlotSize Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }
        public SeriesAggregation Aggregation
        {
            get
            {
                return aggregation;
            }
            set
            {
                aggregation = value;
            }
        }
        public ChartCore ChartCore
        {
            get
            {
                return chartCore;
            }
            set
            {
                chartCore = value;
            }
        }
        public bool IsMissing
        {
            get
            {
                return isMissing;
            }
            set
            {
                isMissing = value;
            }
        }
        public Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Falls back to a placeholder for both null and empty column names.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(ColumnName))
                    return ColumnName;
                return "(choose column)";
            }
        }

        //methods
        public void Read(XElement data)
        {
            ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true, false);
            Style = XmlUtil.GetXAttributeEnumValue<SeriesStyle>(data, "Style", SeriesStyle.Bar);
            Aggregation = XmlUtil.GetXAttributeEnumValue<SeriesAggregation>(data, "Aggregation", SeriesAggregation.Sum);
            Color = ColorStruct.Deserialize(XmlUtil.GetXAttributeValue(data, "Color", true, false));
            Size = XmlUtil.GetXAttributeEnumValue<SeriesPlotSize>(data, "Size", SeriesPlotSize.Medium);
        }

        public XElement Save(string name)
        {
            return new XElement(
                name,
                XmlUtil.CreateAttribute("ColumnName", ColumnName),
                XmlUtil.CreateAttribute("Color", Color.Serialize()),
                XmlUtil.CreateAttribute("Style", Style),
                XmlUtil.CreateAttribute("Aggregation", Aggregation),
                XmlUtil.CreateAttribute("Size", Size));
        }

        /// <summary>
        /// Copies settings, IsMissing and Id but not ChartCore, so the copy has no owner until it
        /// is inserted into an owned SeriesCollection.
        /// </summary>
        public Series Clone()
        {
            return new Series()
            {
                ColumnName = this.ColumnName,
                Color = this.Color,
                Style = this.Style,
                Aggregation = this.Aggregation,
                Size = this.Size,
                IsMissing = this.IsMissing,
                Id = this.Id
            };
        }
        /// <summary>
        /// With a column chosen, appends the aggregation and style descriptions from EnumUtil,
        /// giving text such as "Revenue (&lt;aggregation&gt;) as &lt;style&gt;(s)". With no column
        /// chosen, only the placeholder is returned.
        /// </summary>
        public override string ToString()
        {
            string ret = DisplayName;
            if (!String.IsNullOrEmpty(ColumnName))
                ret += " (" + EnumUtil.GetEnumDescription(Aggregation) + ") as " + EnumUtil.GetEnumDescription(Style) + "(s)";
            return ret;
        }
    }
}
