/*
 * A chart series made of a column, its aggregation and how it is drawn: style, color and size.
 * Read and Save round-trip these as XML attributes, with the color written by Color.ToString and
 * parsed back by ColorConverter. A new series starts Transparent, which SeriesCollection treats as
 * an unchosen color and replaces with a palette color when the series is inserted.
 */
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;

namespace Morph.CSContracts.Entities.Charting
{
    public class Series : IXmlPersistable
    {
        private string _columnName;

        private SeriesStyle _style;
        private SeriesAggregation _aggregation;
        private Color _color;
        private SeriesPlotSize _size;

        private Chart _chart;
        private bool _isMissing;

        /// <summary>
        /// Transparent marks a color not chosen yet, and SeriesCollection replaces it when the
        /// series is inserted.
        /// </summary>
        public Series()
        {
            this.ColumnName = string.Empty;            
            this.Color = Colors.Transparent;
            this.Style = SeriesStyle.Bar;
            this.Size = SeriesPlotSize.Medium;
        }
        
        public string ColumnName
        {   get { return _columnName; }
            set { _columnName = value; }
        }

        [VisualProperty]
        public SeriesStyle Style
        {   get { return _style; }
            set { _style = value; }
        }

        public SeriesAggregation Aggregation
        {   get { return _aggregation; }
            set { _aggregation = value; }
        }

        [VisualProperty]
        public Color Color
        {   get { return _color; }
            set { _color = value; }
        }

        [VisualProperty]
        public SeriesPlotSize Size
        {   get { return _size; }
            set { _size = value; }
        }

        public Chart Chart
        {   get { return _chart; }
            set { _chart = value; }
        }

        public bool IsMissing
        {   get { return _isMissing; } 
            set { _isMissing = value; }
        }

        /// <summary>
        /// An empty ColumnName is shown as "&lt;All Elements&gt;" and also suppresses the
        /// aggregation suffix in ToString.
        /// </summary>
        public string DisplayName
        {   get
            {   if (!string.IsNullOrEmpty(this.ColumnName))
                    return this.ColumnName;
                else
                    return "<All Elements>";
            }
        }

        #region persistence methods

        public void Read(XElement data)
        {
            this.ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true);
            this.Style = XmlUtil.GetXAttributeEnumValue<SeriesStyle>(data, "Style", SeriesStyle.Bar);
            this.Aggregation = XmlUtil.GetXAttributeEnumValue<SeriesAggregation>(data, "Aggregation", SeriesAggregation.Sum);
            // Parses the text that Save writes with Color.ToString, a #AARRGGBB value.
            this.Color = (Color)ColorConverter.ConvertFromString(XmlUtil.GetXAttributeValue(data, "Color", false));
            this.Size = XmlUtil.GetXAttributeEnumValue<SeriesPlotSize>(data, "Size", SeriesPlotSize.Medium);
        }

        public void ReadReferences(XElement data, Project proj)
        { }

        public XElement Save(string name)
        {
            XElement xml = new XElement(name, new XAttribute("ColumnName", this.ColumnName),
                                        new XAttribute("Color", this.Color.ToString()),
                                        new XAttribute("Style", this.Style),
                                        new XAttribute("Aggregation", this.Aggregation),
                                        new XAttribute("Size", this.Size));
            return xml;
        }

        #endregion  //  persistence methods

        #region clone methods

        /// <summary>
        /// Shallow copy: the clone keeps the same Chart reference.
        /// </summary>
        public Series Clone()
        {
            var clone = this.MemberwiseClone() as Series;
            return clone;
        }

        #endregion  //  clone methods

        #region ToString method

        /// <summary>
        /// Example: ColumnName "Sales" with Sum gives "Sales", two spaces, then the aggregation
        /// name as Util.InParentheses formats it. An empty ColumnName gives just "&lt;All
        /// Elements&gt;".
        /// </summary>
        public override string ToString()
        {
            string val = this.DisplayName;
            if (!string.IsNullOrEmpty(this.ColumnName))
                val += "  " + Util.InParentheses(this.Aggregation.ToString());
            return val;
        }

        #endregion  //  ToString method
    }
}
