/*
 * Holds the settings of one cross table: the row fields, the column fields with a selected column,
 * the metrics with a selected metric, the totals and sort options, and the width and format of the
 * metric column. Column and Metric check the selected index against the list and fall back to the
 * first entry when it is out of range. SetColumnWidth and GetCellFormat split column indices the
 * same way: indices below Rows.Count address row fields, and any higher index addresses the shared
 * metric column. Read and Save map the state onto one XML element, and sort details are written
 * and read only when their sort flag is on. SetMetricColumnFormat has to run after the metric
 * selection changes and before GetCellFormat is asked for metric cells.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.CrossTables
{
    public class CrossTableCore
    {
        public CrossTableCore() { }

        /// <summary>
        /// Rows.Count sets the boundary between row-field columns and metric columns in
        /// SetColumnWidth and GetCellFormat.
        /// </summary>
        private CrossTableRowsColumnCollection _rows = new CrossTableRowsColumnCollection();
        public CrossTableRowsColumnCollection Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }

        private bool _addRowWithColumnTotals;
        public bool AddRowWithColumnTotals
        {
            get { return _addRowWithColumnTotals; }
            set { _addRowWithColumnTotals = value; }
        }

        private bool _sortRows;
        public bool SortRows
        {
            get { return _sortRows; }
            set { _sortRows = value; }
        }

        /// <summary>
        /// Read assigns this only when SortRows is on, so with the flag off it keeps its earlier
        /// value.
        /// </summary>
        private string _rowsSortColumn = string.Empty;
        public string RowsSortColumn
        {
            get { return _rowsSortColumn; }
            set { _rowsSortColumn = value; }
        }

        private PivotAggregation _rowsSortAggregation;
        public PivotAggregation RowsSortAggregation
        {
            get { return _rowsSortAggregation; }
            set { _rowsSortAggregation = value; }
        }

        private SortOrder _rowsSortOrder;
        public SortOrder RowsSortOrder
        {
            get { return _rowsSortOrder; }
            set { _rowsSortOrder = value; }
        }

        private StringCollection _columns = new StringCollection();
        public StringCollection Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        /// <summary>
        /// Not range-checked here, because the Column getter falls back on bad values. Read and
        /// Save do not carry it, so a loaded table keeps the index it already had.
        /// </summary>
        private int _selectedColumnIndex;
        public int SelectedColumnIndex
        {
            get { return _selectedColumnIndex; }
            set { _selectedColumnIndex = value; }
        }

        private bool _addColumnWithRowTotals;
        public bool AddColumnWithRowTotals
        {
            get { return _addColumnWithRowTotals; }
            set { _addColumnWithRowTotals = value; }
        }

        private bool _sortColumns;
        public bool SortColumns
        {
            get { return _sortColumns; }
            set { _sortColumns = value; }
        }

        private SortOrder _columnsSortOrder;
        public SortOrder ColumnsSortOrder
        {
            get { return _columnsSortOrder; }
            set { _columnsSortOrder = value; }
        }

        private CrossTableMetricCollection _metrics = new CrossTableMetricCollection();
        public CrossTableMetricCollection Metrics
        {
            get { return _metrics; }
            set { _metrics = value; }
        }

        private int _selectedMetricIndex;
        public int SelectedMetricIndex
        {
            get { return _selectedMetricIndex; }
            set { _selectedMetricIndex = value; }
        }

        /// <summary>
        /// Starts as true, Read falls back to true, and IsEmpty expects true, so a collapsed legend
        /// makes the table count as non-empty.
        /// </summary>
        private bool _isLegendExpanded = true;
        public bool IsLegendExpanded
        {
            get { return _isLegendExpanded; }
            set { _isLegendExpanded = value; }
        }

        /// <summary>
        /// Serves as the initial width, as the Read fallback when the attribute is missing, and as
        /// the value IsEmpty compares against.
        /// </summary>
        public const int DefaultMetricColumnWidth = 80;

        private int _metricColumnWidth = DefaultMetricColumnWidth;
        public int MetricColumnWidth
        {
            get { return _metricColumnWidth; }
            set { _metricColumnWidth = value; }
        }

        /// <summary>
        /// Resolves the selected column name. For example, with Columns ["A","B"] and
        /// SelectedColumnIndex -1, the range check fails and "A" is returned. A null or empty list
        /// gives string.Empty.
        /// </summary>
        public string Column
        {
            get
            {
                if (!CollectionUtil.IsListNullOrEmpty(Columns))
                {
                    if (!NumberUtil.IsBetween(SelectedColumnIndex, 0, Columns.Count - 1, true, true))
                    {
                        return Columns[0];
                    }
                    else
                    {
                        return Columns[SelectedColumnIndex];
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same resolution as Column, but with no metrics it returns null, so callers such as
        /// SetMetricColumnFormat must check for null.
        /// </summary>
        public CrossTableMetric Metric
        {
            get
            {
                if (!CollectionUtil.IsListNullOrEmpty(Metrics))
                {
                    if (!NumberUtil.IsBetween(SelectedMetricIndex, 0, Metrics.Count - 1, true, true))
                    {
                        return Metrics[0];
                    }
                    else
                    {
                        return Metrics[SelectedMetricIndex];
                    }
                }

                return null;
            }

            // Null moves the selection back to index 0. Otherwise the index is looked up with ==,
            // so the selection follows whatever equality the metric type defines.
            set
            {
                if (value != null)
                {
                    var xm = Metrics.FirstOrDefault(m => m == value);
                    SelectedMetricIndex = Metrics.IndexOf(xm);
                }
                else
                {
                    SelectedMetricIndex = 0;
                }
            }
        }

        /// <summary>
        /// With Rows.Count 2, col 0 or 1 sets that row field's own width, while col 2, 3 and beyond
        /// all set the one MetricColumnWidth shared by every metric column.
        /// </summary>
        public void SetColumnWidth(int col, int width)
        {
            if (col <= Rows.Count - 1)
            {
                Rows[col].Width = width;
            }
            else
            {
                MetricColumnWidth = width;
            }
        }

        /// <summary>
        /// Derived state: Read, Save, IsEmpty and Clone all ignore it, so it is rebuilt only by
        /// calling SetMetricColumnFormat.
        /// </summary>
        private ColumnFormat _metricColumnFormat;
        public ColumnFormat MetricColumnFormat
        {
            get { return _metricColumnFormat; }
            set { _metricColumnFormat = value; }
        }

        /// <summary>
        /// Reads the format from the dataset field named by the currently resolved Metric, so it
        /// must be called again after SelectedMetricIndex or Metrics change.
        /// </summary>
        public void SetMetricColumnFormat(IDataset ds)
        {
            // Reset first, so a missing dataset, metric or field yields NoFormat rather than a
            // format left over from an earlier metric.
            this.MetricColumnFormat = ColumnFormat.NoFormat;

            if (ds != null && Metric != null && !string.IsNullOrEmpty(Metric.ColumnName))
            {
                // FindField returns an F# option, and IsNone is checked first because reading
                // Value from None would fail.
                FSharpOption<IField> fld = ds.FindField(Metric.ColumnName);

                if (!fld.IsNone())
                {
                    this.MetricColumnFormat = fld.Value.MetaColumn.Format;
                }
            }
        }

        /// <summary>
        /// Uses the same split as SetColumnWidth: row-field columns take the format of the dataset
        /// field at that index, and later columns take the metric format. Without a dataset every
        /// cell is NoFormat.
        /// </summary>
        public ColumnFormat GetCellFormat(IDataset ds, int col, int row)
        {
            // The row argument is not used, so the format depends only on the column. For a
            // row-field column the code takes dataset field number col, which matches only when
            // the dataset lists the row fields first and in the same order.
            if (ds != null)
            {
                if (col <= Rows.Count - 1)
                {
                    MetaColumn mc = ds.Fields[col].MetaColumn;
                    return mc.Format;
                }
                else
                {
                    // Use the specific metric column format.
                    return MetricColumnFormat;
                }
            }

            return ColumnFormat.NoFormat;
        }

        /// <summary>
        /// Problems are added to res rather than thrown. When ds is null, only the required-value
        /// checks run and the column-existence checks are skipped.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, IDataset ds)
        {
            Rows.ValidateProperties(res, ds);

            // The sort column is required only while row sorting is on, which matches Read and
            // Save, where it exists only under the same flag.
            if (SortRows)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, this.RowsSortColumn, Res.PropCrossTableRowsSortColumn, false);

                if (ds != null)
                {
                    ValidationUtil.ValidateColumnExistence(res, ds, this.RowsSortColumn);
                }
            }

            // Each column entry is checked on its own, so a list with two blank names adds two
            // errors.
            foreach (string column in this.Columns)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, column, Res.PropCrossTableColumnsColumn, false);

                if (ds != null)
                {
                    ValidationUtil.ValidateColumnExistence(res, ds, column);
                }
            }

            this.Metrics.ValidateProperties(res, ds);
        }

        /// <summary>
        /// Mirrors Save: child elements fill the three collections, attributes set the flags, and a
        /// missing attribute falls back to its default (false, Sum, Ascending,
        /// DefaultMetricColumnWidth, true).
        /// </summary>
        public void Read(XElement data)
        {
            Rows.Read(data.Element(CrossTableXmlNames.RowColsX));

            AddRowWithColumnTotals = XmlUtil.GetXAttributeBoolValue(data, CrossTableXmlNames.AddRowWithColTotalsX, false);
            SortRows = XmlUtil.GetXAttributeBoolValue(data, CrossTableXmlNames.SortRows, false);
            if (SortRows)
            {
                RowsSortColumn = XmlUtil.GetXAttributeValue(data, CrossTableXmlNames.RowsSortColumn, true, false);
                RowsSortAggregation = XmlUtil.GetXAttributeEnumValue<PivotAggregation>(data, CrossTableXmlNames.RowsSortAggregation, PivotAggregation.Sum);
                RowsSortOrder = XmlUtil.GetXAttributeEnumValue<SortOrder>(data, CrossTableXmlNames.RowsSortOrder, SortOrder.Ascending);
            }

            Columns.Read(data.Element(CrossTableXmlNames.ColsX));
            AddColumnWithRowTotals = XmlUtil.GetXAttributeBoolValue(data, CrossTableXmlNames.AddColsWithRowTotalsX, false);
            SortColumns = XmlUtil.GetXAttributeBoolValue(data, CrossTableXmlNames.SortCols, false);
            if (SortColumns)
            {
                ColumnsSortOrder = XmlUtil.GetXAttributeEnumValue<SortOrder>(data, CrossTableXmlNames.ColsSortOrder, SortOrder.Ascending);
            }

            Metrics.Read(data.Element(CrossTableXmlNames.MetricsX));
            MetricColumnWidth = XmlUtil.GetXAttributeIntValue(data, CrossTableXmlNames.MetricColWidthX, DefaultMetricColumnWidth);

            IsLegendExpanded = XmlUtil.GetXAttributeBoolValue(data, CrossTableXmlNames.IsLegendExpandedX, true);
        }

        /// <summary>
        /// Creates a new element with the given name and fills it through the overload below, so
        /// both paths write the same layout.
        /// </summary>
        public XElement Save(string name)
        {
            XElement data = new XElement(name);
            Save(data);

            return data;
        }

        /// <summary>
        /// Appends to the caller's element instead of replacing its content. Sort details are
        /// written only under their flags, and the selected indexes and MetricColumnFormat are not
        /// written.
        /// </summary>
        public void Save(XElement data)
        {
            data.Add(
                Rows.Save(CrossTableXmlNames.RowColsX),
                XmlUtil.CreateAttribute(CrossTableXmlNames.AddRowWithColTotalsX, AddRowWithColumnTotals),
                XmlUtil.CreateAttribute(CrossTableXmlNames.SortRows, SortRows)
                );
            if (SortRows)
            {
                data.Add(
                    XmlUtil.CreateAttribute(CrossTableXmlNames.RowsSortColumn, RowsSortColumn),
                    XmlUtil.CreateAttribute(CrossTableXmlNames.RowsSortAggregation, RowsSortAggregation),
                    XmlUtil.CreateAttribute(CrossTableXmlNames.RowsSortOrder, RowsSortOrder)
                    );
            }

            data.Add(
                Columns.Save(CrossTableXmlNames.ColsX),
                XmlUtil.CreateAttribute(CrossTableXmlNames.AddColsWithRowTotalsX, AddColumnWithRowTotals),
                XmlUtil.CreateAttribute(CrossTableXmlNames.SortCols, SortColumns)
                );
            if (SortColumns)
            {
                data.Add(XmlUtil.CreateAttribute(CrossTableXmlNames.ColsSortOrder, ColumnsSortOrder));
            }

            data.Add(
                Metrics.Save(CrossTableXmlNames.MetricsX),
                XmlUtil.CreateAttribute(CrossTableXmlNames.MetricColWidthX, MetricColumnWidth),
                XmlUtil.CreateAttribute(CrossTableXmlNames.IsLegendExpandedX, IsLegendExpanded)
                );
        }

        /// <summary>
        /// True only when every listed setting still has its initial value. For example, SortRows
        /// false with RowsSortColumn "X" left over still counts as non-empty, and
        /// MetricColumnFormat is not considered.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return
                    CollectionUtil.IsListNullOrEmpty(this.Rows) &&
                    !this.AddRowWithColumnTotals &&
                    !this.SortRows &&
                    string.IsNullOrEmpty(this.RowsSortColumn) &&
                    this.RowsSortAggregation == default(PivotAggregation) &&
                    this.RowsSortOrder == default(SortOrder) &&

                    CollectionUtil.IsListNullOrEmpty(this.Columns) &&
                    this.SelectedColumnIndex == 0 &&
                    !this.AddColumnWithRowTotals &&
                    !this.SortColumns &&
                    this.ColumnsSortOrder == default(SortOrder) &&

                    CollectionUtil.IsListNullOrEmpty(this.Metrics) &&
                    this.SelectedMetricIndex == 0 &&

                    this.MetricColumnWidth == DefaultMetricColumnWidth &&
                    IsLegendExpanded
                    ;
            }
        }

        /// <summary>
        /// The three collections go through their own Clone, and scalar settings are assigned
        /// directly. MetricColumnFormat is not copied, so call SetMetricColumnFormat on the copy
        /// before using GetCellFormat for metric cells.
        /// </summary>
        public CrossTableCore Clone()
        {
            return new CrossTableCore()
            {
                Rows = this.Rows.Clone(),
                AddRowWithColumnTotals = this.AddRowWithColumnTotals,
                SortRows = this.SortRows,
                RowsSortColumn = this.RowsSortColumn,
                RowsSortAggregation = this.RowsSortAggregation,
                RowsSortOrder = this.RowsSortOrder,

                Columns = this.Columns.Clone(),
                SelectedColumnIndex = this.SelectedColumnIndex,
                AddColumnWithRowTotals = this.AddColumnWithRowTotals,
                SortColumns = this.SortColumns,
                ColumnsSortOrder = this.ColumnsSortOrder,

                Metrics = this.Metrics.Clone(),
                SelectedMetricIndex = this.SelectedMetricIndex,
                MetricColumnWidth = this.MetricColumnWidth,
                IsLegendExpanded = this.IsLegendExpanded
            };
        }
    }
}
