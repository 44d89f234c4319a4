/*
 * A chart category made of a column name plus sort settings: by its own values, by a series, or by
 * another column with an aggregation. Read loads the scalar settings and, for series sorting, only
 * a series index. ReadReferences later turns that index into a Series from the owning chart, so
 * Chart must be set and the chart's series read first. Save recomputes the index from the sort
 * series' current position.
 */
using System;
using System.Xml.Linq;
using Morph.FSContracts.Database;

namespace Morph.CSContracts.Entities.Charting
{
    public class Category : IXmlPersistable
    {
        private string _columnName;

        private CategorySortType _sortType;
        private SortOrder _sortOrder;
        private Series _sortSeries;
        private int _sortSeriesIndex;
        private string _sortColumnName;
        private Aggregation _sortColumnAggregation;

        private Chart _chart;
        private bool _isMissing;

        /// <summary>
        /// Both names start empty because an XAttribute cannot take a null value, so Save works on
        /// a fresh category.
        /// </summary>
        public Category()
        {
            this.ColumnName = string.Empty;
            this.SortColumnName = string.Empty; 
        }

        public string ColumnName
        {   get { return _columnName; } 
            set { _columnName = value; } 
        }

        public CategorySortType SortType
        {   get { return _sortType; } 
            set { _sortType = value; }
        }

        public SortOrder SortOrder
        {   get { return _sortOrder; } 
            set { _sortOrder = value; }
        }

        public Series SortSeries
        {   get { return _sortSeries; } 
            set { _sortSeries = value; }
        }

        public int SortSeriesIndex
        {   get { return _sortSeriesIndex; } 
            set { _sortSeriesIndex = value; }
        }

        public string SortColumnName
        {   get { return _sortColumnName; } 
            set { _sortColumnName = value; } 
        }

        public Aggregation SortColumnAggregation
        {   get { return _sortColumnAggregation; } 
            set { _sortColumnAggregation = value; } 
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
        /// Empty when no sort series is set.
        /// </summary>
        public string SortSeriesName
        {   get    
            {   string val = string.Empty;
                if (this.SortSeries != null)
                    val = this.SortSeries.ColumnName;
                return val;
            }
        }

        /// <summary>
        /// An empty ColumnName is shown as "&lt;All Elements&gt;".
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

        /// <summary>
        /// Sort details are read only for the sort type that uses them, and the others keep their
        /// current values. For Series sorting, only the index is read here.
        /// </summary>
        public void Read(XElement data)
        {
            this.ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true);
            this.SortType = XmlUtil.GetXAttributeEnumValue<CategorySortType>(data, "SortType", CategorySortType.Values);
            this.SortOrder = XmlUtil.GetXAttributeEnumValue<SortOrder>(data, "SortOrder", SortOrder.Ascending);

            if (this.SortType == CategorySortType.Series)
                this.SortSeriesIndex = XmlUtil.GetXAttributeIntValue(data, "SortSeriesIndex", 0);

            else if (this.SortType == CategorySortType.Column)
            {   this.SortColumnName = XmlUtil.GetXAttributeValue(data, "SortColumnName", true);
                this.SortColumnAggregation = XmlUtil.GetXAttributeEnumValue<Aggregation>(data, "SortColumnAggregation", Aggregation.None);
            }
        }

        /// <summary>
        /// Needs Chart, which CategoryCollection sets on insert, and the chart's series already
        /// read; the saved index picks the series by position.
        /// </summary>
        public void ReadReferences(XElement data, Project proj)
        {
            if (this.SortType == CategorySortType.Series)
                this.SortSeries = this.Chart.Series[this.SortSeriesIndex];
        }

        public XElement Save(string name)
        {
            XElement xml = new XElement(name, new XAttribute("ColumnName", this.ColumnName),
                                        new XAttribute("SortType", this.SortType),
                                        new XAttribute("SortOrder", this.SortOrder));

            // The index is recomputed from the series' current position in its chart, so
            // reordering series before saving still points at the same series.
            if (this.SortType == CategorySortType.Series)
            {   this.SortSeriesIndex = SortSeries.Chart.Series.IndexOf(this.SortSeries);
                xml.Add(new XAttribute("SortSeriesIndex", this.SortSeriesIndex));
            }
            else if (this.SortType == CategorySortType.Column)
            {   xml.Add(new XAttribute("SortColumnName", this.SortColumnName));
                xml.Add(new XAttribute("SortColumnAggregation", this.SortColumnAggregation));
            }

            return xml;
        }

        #endregion  //  persistence methods

        #region clone methods

        /// <summary>
        /// Shallow copy: the clone shares Chart and SortSeries with the original.
        /// </summary>
        public Category Clone()
        {
            var clone = this.MemberwiseClone() as Category;
            return clone;
        }

        #endregion  //  clone methods
    }
}
