/*
 * Adapts a report table view to the report grid. It supplies each cell's text, alignment and
 * brushes, the row counts and the column widths from the table's calculated dataset. It also
 * stores widths the user sets back into the view's column list. When the view has totals, the last
 * displayed column is highlighted and filled with per-field totals, and one extra row is counted.
 * Most members first check MetaDataset.IsCalculated and fall back to an empty cell or a fixed
 * width while the data is not calculated.
 */
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

internal sealed class ReportGridAdapter : ReportElement
{
    public ReportGridAdapter(ReportTablePresenter presenter, ReportViewBase view) : base(presenter, view)
    {
    }

    public ReportTableView GetTableView()
    {
        // Casts the base View, so this throws InvalidCastException if the adapter was built with
        // any other view type.
        return (ReportTableView)View;
    }

    /// <summary>
    /// Null when GetReportTable returns null.
    /// </summary>
    public Table Table => GetReportTable()?.Table;

    public override async Task RefreshAsync()
    {
        // Loads the current source dataset as the meta dataset before the base refresh runs, so
        // the base works from current data.
        SetMetaDataset(GetSourceDataset());

        await base.RefreshAsync();
    }

    protected override Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int rowIndex, int columnIndex)
    {
        if (MetaDataset.IsCalculated(GetMetaDataset()))
        {
            var dataset = GetMetaDataset().Dataset;

            // When the view has totals, the last displayed column is the totals column. Here the
            // row index selects a field, so each row shows that field's total.
            if (columnIndex == reportGrid.ColumnDisplayCount() - 1 && GetTableView().HasTotals)
            {
                var columnName = dataset.Fields[rowIndex].Name;

                var columnFormat = dataset.Fields[rowIndex].MetaColumn.Format;

                var columnTotalText = string.Empty;

                // Only the first row carries the totals label, followed by a resolved suffix. A
                // blank label is dropped.
                var labelText = rowIndex == 0 && !string.IsNullOrWhiteSpace(GetTableView().TotalsLabel)
                    ? GetTableView().TotalsLabel + ResourceStrings.ResolveString(548604189)
                    : string.Empty;

                var columnTotal = GetTableView().ColumnTotals.FindByKey(columnName);

                if (columnTotal != null)
                {
                    var total = columnTotal.Result;
                    // A Sum total keeps the field's own format, and any other aggregation is shown
                    // as a plain number.
                    var format = columnTotal.Aggregation == Aggregation.Sum ? columnFormat : ColumnFormat.Number;

                    // A total that holds nothing leaves the cell text empty.
                    if (!total.IsNothing)
                    {
                        columnTotalText = ContractsUtil.GetCellText(total, format);
                    }
                }

                var alignment = TextAlignment.Right;

                // For example, on row 0 with a label and no total, the cell shows only the label,
                // left-aligned. With a total, it shows the label plus the total, right-aligned.
                if (!string.IsNullOrWhiteSpace(labelText))
                {
                    if (!string.IsNullOrWhiteSpace(columnTotalText))
                    {
                        columnTotalText = labelText + columnTotalText;
                    }
                    else
                    {
                        columnTotalText = labelText;
                        alignment = TextAlignment.Left;
                    }
                }

                return new Tuple<string, TextAlignment, Brush, Brush>(columnTotalText, alignment, Brushes.WhiteSmoke, null);
            }

            var format2 = dataset.Fields[rowIndex].MetaColumn.Format;

            // While rendering, no default brush is passed.
            var brush = isRendering ? null : GetDefaultBrush();

            return CellFormatting.GetCellTextAndAlignmentColorWithFormat(dataset, format2, rowIndex, columnIndex, brush, GetSharedBrush());
        }

        // While the data is not calculated, the cell is empty, with default alignment and no
        // brushes.
        return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, default, null, null);
    }

    protected override bool IsHighlighted(int rowIndex, int columnIndex)
    {
        // Uses the same test as the totals column in GetCellContent, so exactly the totals cells
        // are highlighted.
        return columnIndex == reportGrid.ColumnDisplayCount() - 1 && GetTableView().HasTotals;
    }

    protected override string GetEmptyMessage() => "Column Name";

    protected override int GetRowCount(IDataset dataset)
    {
        // For example, a dataset of 5 entries gives 6 rows when totals are on.
        return GetTableView().HasTotals ? dataset.Length + 1 : dataset.Length;
    }

    protected override void OnCellActivated(int columnIndex, int value)
    {
        // A new width is stored only when the table output is calculated, but UpdateMaxWidth runs
        // in either case.
        if (MetaDataset.IsCalculated(Table.Output))
        {
            var fieldName = GetSourceDataset().Dataset.Fields[columnIndex].Name;

            // An existing column entry keyed by the field name is updated in place; a missing one
            // is added with the new width.
            var column = GetTableView().Columns.FindByKey(fieldName);

            if (column != null)
            {
                column.Width = value;
            }
            else
            {
                column = new Column(fieldName, value);

                GetTableView().Columns.Add(column);
            }
        }

        UpdateMaxWidth();
    }

    protected override void OnCellEdited(int columnIndex, int newIndex)
    {
        OnSelectionChanged(columnIndex);
    }

    protected override int GetColumnWidth(int columnIndex)
    {
        if (MetaDataset.IsCalculated(GetSourceDataset()))
        {
            var fieldName = GetSourceDataset().Dataset.Fields[columnIndex].Name;

            var column = GetTableView().Columns.FindByKey(fieldName);

            if (column == null)
            {
                // With no stored width, this falls back to the field's own MetaColumn width.
                return GetSourceDataset().Dataset.Fields[columnIndex].MetaColumn.Width;
            }

            return column.Width;
        }

        // Fixed width of 80 while the source dataset is not calculated.
        return 80;
    }

    /// <summary>
    /// True only when the output is calculated and one of its fields has a MetaColumn that compares
    /// equal to this one with ==.
    /// </summary>
    public bool IsColumnInOutput(MetaColumn column) => MetaDataset.IsCalculated(Table.Output) && Table.Output.Dataset.Fields.Any(f => f.MetaColumn == column);
}
