/*
 * Models a chart category: a list of candidate column names with one of them selected, plus the
 * sort setting, which is by values, by a series, or by a column with an aggregation. Read restores
 * the names and sort settings but keeps a series sort only as an index. ReadReferences must be
 * called afterwards, once ChartCore holds its series, to turn that index into a Series. Save goes
 * the other way and recomputes the index from the live SortSeries. Clone copies the settings into
 * another chart and picks the sort series there by position.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Charting
{
    public class Category : IXmlPersistable
    {
        private StringCollection columnNames = new StringCollection();
        /// <summary>
        /// The setter does not check this value; the ColumnName getter falls back to the first name
        /// when it is out of range.
        /// </summary>
        private int selectedColumnIndex = 0;
        private CategorySortType sortCategory;
        private SortOrder sortOrder;
        /// <summary>
        /// SortSeries and SortSeriesIndex describe the same series: the index comes from Read,
        /// ReadReferences turns it into the reference, and Save recomputes the index from the
        /// reference.
        /// </summary>
        private Series? sortSeries = null;
        private int sortSeriesIndex = 0;
        private string sortColumnName = string.Empty;
        private Aggregation sortColumnAggregation;
        /// <summary>
        /// The owning chart, assigned by CategoryCollection when the category is inserted;
        /// ReadReferences and Clone read its series.
        /// </summary>
        private ChartCore? chartCore = null;
        private bool isMissing = false;

        public Category()
        {

        }

        public StringCollection ColumnNames
        {
            get => columnNames;
            set => columnNames = value;
        }

        public int SelectedColumnIndex
        {
            get => selectedColumnIndex;
            set => selectedColumnIndex = value;
        }

        public CategorySortType SortType
        {
            get => sortCategory;
            set => sortCategory = value;
        }

        public SortOrder SortOrder
        {
            get => sortOrder;
            set => sortOrder = value;
        }

        public Series? SortSeries
        {
            get => sortSeries;
            set => sortSeries = value;
        }

        public int SortSeriesIndex
        {
            get => sortSeriesIndex;
            set => sortSeriesIndex = value;
        }

        public string SortColumnName
        {
            get => sortColumnName;
            set => sortColumnName = value;
        }

        public Aggregation SortColumnAggregation
        {
            get => sortColumnAggregation;
            set => sortColumnAggregation = value;
        }

        public ChartCore? ChartCore
        {
            get => chartCore;
            set => chartCore = value;
        }

        public bool IsMissing
        {
            get => isMissing;
            set => isMissing = value;
        }

        /// <summary>
        /// Getter example: with names ["A","B"], index 1 gives "B", index 5 gives "A", and an empty
        /// list gives "". The setter selects the name's position in the list.
        /// </summary>
        public string ColumnName
        {
            get
            {
                if (CollectionUtil.IsListNullOrEmpty(ColumnNames))
                {
                    return string.Empty;
                }
                else
                {
                    if (NumberUtil.IsBetween(SelectedColumnIndex, 0, ColumnNames.Count - 1))
                    {
                        return ColumnNames[SelectedColumnIndex]!;
                    }
                    else
                    {
                        return ColumnNames[0]!;
                    }
                }
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // A name not found in the list gives -1, which is turned into 0, so setting
                    // "C" on ["A","B"] selects "A".
                    SelectedColumnIndex = ColumnNames.IndexOf(value);
                    if (SelectedColumnIndex == -1)
                    {
                        SelectedColumnIndex = 0;
                    }
                }
                else
                {
                    SelectedColumnIndex = 0;
                }
            }
        }

        /// <summary>
        /// Uses the sort series' column name, or empty when no series is bound.
        /// </summary>
        public string SortSeriesName
        {
            get
            {
                if (SortSeries is null)
                {
                    return string.Empty;
                }
                else
                {
                    return SortSeries.ColumnName;
                }
            }
        }

        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(ColumnName))
                {
                    return ColumnName;
                }
                else
                {
                    return GeneralConstants.NotAvailablePlaceholder;
                }
            }
        }

        /// <summary>
        /// Example: names ["Sales","Cost","Qty"] with index 0 give "Sales + 2 others"; a single
        /// name gives just that name.
        /// </summary>
        public string LongDisplayName
        {
            get
            {
                if (CollectionUtil.IsListNullOrEmpty(ColumnNames) || string.IsNullOrEmpty(ColumnName))
                {
                    return GeneralConstants.NotAvailablePlaceholder;
                }

                if (ColumnNames.Count == 1)
                {
                    return ColumnName;
                }
                else
                {
                    return $"{ColumnName} + {ColumnNames.Count - 1} others";
                }
            }
        }

        /// <summary>
        /// Only a series sort is resolved. If there is no chart, no series, or the index is out of
        /// range, SortSeries is left as it was, which is null straight after Read.
        /// </summary>
        public void ReadReferences()
        {
            if (SortType == CategorySortType.Series && ChartCore is not null && !CollectionUtil.IsListNullOrEmpty(ChartCore.Series) && NumberUtil.IsBetween(SortSeriesIndex, 0, ChartCore.Series.Count - 1))
            {
                SortSeries = ChartCore.Series[SortSeriesIndex];
            }
        }

        /// <summary>
        /// The column names element must be present. A missing sort type defaults to Values and a
        /// missing order to Ascending, and only the attributes of the active sort type are read.
        /// </summary>
        public void Read(XElement data)
        {
            this.ColumnNames.Read(data.Element(Schema.CATEGORY_COLUMNNAMES)!);
            this.SortType = data.GetXAttributeEnumValue<CategorySortType>(Schema.CATEGORY_SORT_TYPE, CategorySortType.Values);
            this.SortOrder = data.GetXAttributeEnumValue<SortOrder>(Schema.CATEGORY_SORT_ORDER, SortOrder.Ascending);
            if (this.SortType == CategorySortType.Series)
            {
                // Only the position is read here; ReadReferences later turns it into a Series.
                SortSeriesIndex = data.GetXAttributeIntValue(Schema.CATEGORY_SORT_SERIE, 0);
            }
            else if (this.SortType == CategorySortType.Column)
            {
                this.SortColumnName = data.GetXAttributeValue(Schema.CATEGORY_SORT_COLUMN, true);
                this.SortColumnAggregation = data.GetXAttributeEnumValue<Aggregation>(Schema.CATEGORY_SORT_COLUMN_AGGREGATION, Aggregation.None);
            }
        }

        /// <summary>
        /// Writes the column names and sort settings as one element with the given name, plus the
        /// attributes that belong to the active sort type.
        /// </summary>
        public XElement Save(string name)
        {
            var ret = new XElement(name,
                this.ColumnNames.Save(Schema.CATEGORY_COLUMNNAMES),
                XmlUtil.CreateAttribute(Schema.CATEGORY_SORT_TYPE, this.SortType),
                XmlUtil.CreateAttribute(Schema.CATEGORY_SORT_ORDER, this.SortOrder)
            );
            if (this.SortType == CategorySortType.Series)
            {
                // A series sort needs SortSeries set and linked to its chart. Recomputing the
                // index here records the series' current position after any reordering, and it
                // also updates SortSeriesIndex.
                SortSeriesIndex = SortSeries!.ChartCore.Series.IndexOf(SortSeries);
                ret.Add(XmlUtil.CreateAttribute(Schema.CATEGORY_SORT_SERIE, SortSeriesIndex));
            }
            else if (this.SortType == CategorySortType.Column)
            {
                ret.Add(XmlUtil.CreateAttribute(Schema.CATEGORY_SORT_COLUMN, SortColumnName));
                ret.Add(XmlUtil.CreateAttribute(Schema.CATEGORY_SORT_COLUMN_AGGREGATION, SortColumnAggregation));
            }

            return ret;
        }

        /// <summary>
        /// This category's ChartCore must be set. The clone gets the series at the same position in
        /// the target chart, or null when the index is out of range for this chart's series.
        /// </summary>
        public Category Clone(ChartCore chartCore)
        {
            // The sort series' position now, as Save writes it (SortSeriesIndex is only brought up to date on save and read).
            int sortSeriesIndex = this.SortSeries != null ? this.ChartCore!.Series.IndexOf(this.SortSeries) : this.SortSeriesIndex;
            // ChartCore is not set here; adding the clone to a CategoryCollection assigns it.
            return new Category()
            {
                ColumnNames = this.ColumnNames.Clone(),
                SelectedColumnIndex = this.SelectedColumnIndex,
                SortType = this.SortType,
                SortOrder = this.SortOrder,
                SortSeriesIndex = sortSeriesIndex,
                SortSeries = (!CollectionUtil.IsListNullOrEmpty(this.ChartCore!.Series) && NumberUtil.IsBetween(sortSeriesIndex, 0, ChartCore.Series.Count - 1)) ? chartCore.Series[sortSeriesIndex] : null,
                SortColumnName = this.SortColumnName,
                SortColumnAggregation = this.SortColumnAggregation
            };
        }
    }
}
