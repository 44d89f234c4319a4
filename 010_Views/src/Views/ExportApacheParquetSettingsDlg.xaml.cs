/*
 * Builds the column rows for Parquet export settings from the dataset's field names and the saved
 * column settings, and keeps them in items, which is bound to columnsControl. LoadColumns must run
 * first because every other method reads items or dataset. Rows are turned back into the data
 * contract through GetSelectedColumns, and their types can be filled in by DetectColumnTypes or by
 * the checkbox handler. Every edit is reported through the handlers registered with
 * AddChangedHandler.
 */
namespace Views;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Parquet;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

internal sealed partial class ExportApacheParquetSettingsDlg : UserControl
{
    private ObservableCollection<ExportColumnItem> items;
    private MetaDataset? dataset;
    private EventHandler? changed;

    public ExportApacheParquetSettingsDlg() => InitializeComponent();

    private void SelectAllButton_Click(object sender, RoutedEventArgs e) => SetAllSelected(selected: true);

    private void ClearAllButton_Click(object sender, RoutedEventArgs e) => SetAllSelected(selected: false);

    private void ColumnItem_Changed(object? sender, EventArgs? e) => OnChanged(e);

    private void DetectTypesButton_Click(object sender, RoutedEventArgs e) => DetectColumnTypes();

    public void LoadColumns(ExportApacheParquetColumnCollection columns, MetaDataset metaDataset)
    {
        items = [];
        dataset = metaDataset;
        // When the dataset is not calculated, fieldNames stays empty, so the first loop adds
        // nothing and every saved column goes through the second loop.
        var isUncalculated = !MetaDataset.IsCalculated(dataset);
        var fieldNames = !isUncalculated ? dataset.Dataset.FieldNames.ToList() : new List<string>();
        // Rows follow the dataset's field order, and saved settings are matched to fields by exact
        // name. SingleOrDefault throws if two saved columns share a name.
        for (var index = 0; index <= fieldNames.Count - 1; index++)
        {
            var apacheParquetColumn = columns.SingleOrDefault(u => u.Name == fieldNames[index]);
            if (apacheParquetColumn != null)
                items.Add(new ExportColumnItem(apacheParquetColumn, false));
            else
                items.Add(new ExportColumnItem(fieldNames[index], false, false));
        }

        // Saved columns whose name is not a current field are added after the field rows, in saved
        // order, with the flag set to true. For example, fields A,B and saved B,C give the rows A
        // (new), B (saved) and C (appended).
        HashSet<string> stringSet = [.. fieldNames];
        foreach (var apacheParquetColumn in columns)
        {
            if (!stringSet.Contains(apacheParquetColumn.Name))
                items.Add(new ExportColumnItem(apacheParquetColumn, true));
        }

        columnsControl.ItemsSource = items;

        // The hint and the calculated panel are shown the opposite way round, so exactly one of
        // them is visible.
        WpfUtil.SetVisibility(isUncalculated, uncalculatedHint);
        WpfUtil.SetVisibility(!isUncalculated, calculatedPanel);
    }

    private void DetectColumnTypes()
    {
        // Returns without raising Changed when there are no calculated fields to inspect.
        if (!MetaDataset.IsCalculated(dataset))
            return;
        // default(TypeMismatchHandling) is the enum's zero value.
        var basicExportColumns = ParquetExportDriver.MakeBasicExportColumns(dataset.Dataset.Fields, default(TypeMismatchHandling));
        for (var index = 0; index < basicExportColumns.Length; ++index)
        {
            var exportColumn = basicExportColumns[index];
            var columnItem = items.SingleOrDefault(z => z.ColumnName == exportColumn.Name);
            // Rows are found by name. Rows with IsMissing set, and export columns with no matching
            // row, are left unchanged.
            if (columnItem is { IsMissing: false })
            {
                columnItem.Type = ToColumnType(exportColumn.ExportType, out var unsigned);
                columnItem.IsAdjustedToUTC = exportColumn.IsAdjustedToUTC;
                columnItem.CanBeNull = exportColumn.IsOptional;
                columnItem.Unsigned = unsigned;
                // The row's container is looked up and redrawn so the new values show. The ?.
                // skips rows whose container is not found.
                WpfUtil.FindItemControl<ColumnItemContainer>(columnsControl, columnItem, LocalizedText.htr(-1438927218), true)?.RefreshUI();
            }
        }

        // Raised once for the whole pass, even when no row was updated.
        OnChanged(EventArgs.Empty);
    }

    private void ColumnCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
        var columnItem = (ExportColumnItem)((FrameworkElement)sender).Tag;
        // Detection runs only for rows still typed Binary, the fallback type from ToColumnType,
        // and it runs on both check and uncheck.
        if (columnItem.Type == ApacheParquetColumnType.Binary && MetaDataset.IsCalculated(dataset))
        {
            var field = dataset.Dataset.GetField(columnItem.ColumnName);
            if (field != null)
            {
                var detected = ParquetUtils.DetectBasicExportType(field, 80);
                var type = ToColumnType(detected.Item3, out var unsigned);
                columnItem.Type = type;
                columnItem.Unsigned = unsigned;
                WpfUtil.FindItemControl<ColumnItemContainer>(columnsControl, columnItem, LocalizedText.htr(-1438927218), true)?.RefreshUI();
            }
        }

        // Raised on every toggle, whether or not detection ran.
        OnChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Maps a detected export type to a column type, and reports through unsigned whether the
    /// source was an unsigned integer. For example, NUMBER_U16 gives Int32 with unsigned set to
    /// true.
    /// </summary>
    private static ApacheParquetColumnType ToColumnType(ParquetExportType exportType, out bool unsigned)
    {
        // Reset first so that every branch leaves the out value defined. Only the U-prefixed cases
        // set it to true.
        unsigned = false;
        switch (exportType)
        {
            case ParquetExportType.NUMBER_AUTO_PRECISION:
                return ApacheParquetColumnType.Decimal;
            case ParquetExportType.NUMBER_DOUBLE:
                return ApacheParquetColumnType.Double;
            case ParquetExportType.NUMBER_U32:
                unsigned = true;
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.NUMBER_I32:
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.NUMBER_U64:
                unsigned = true;
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.NUMBER_I64:
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.NUMBER_U16:
                unsigned = true;
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.NUMBER_I16:
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.NUMBER_U8:
                unsigned = true;
                return ApacheParquetColumnType.Int32;
            case ParquetExportType.DATE:
                return ApacheParquetColumnType.DateTime;
            case ParquetExportType.TIME:
                return ApacheParquetColumnType.TimeSpan;
            case ParquetExportType.DATE_STRING:
                return ApacheParquetColumnType.String;
            case ParquetExportType.TIME_STRING:
                return ApacheParquetColumnType.String;
            case ParquetExportType.STRING:
            case ParquetExportType.RAW_STRING:
            case ParquetExportType.BOOL_INT:
                return ApacheParquetColumnType.String;
            case ParquetExportType.BOOL:
                return ApacheParquetColumnType.Bool;
            default:
                // Any type not listed falls back to Binary, which makes
                // ColumnCheckBox_CheckedChanged try detection again.
                return ApacheParquetColumnType.Binary;
        }
    }

    /// <summary>
    /// Does not raise Changed itself.
    /// </summary>
    private void SetAllSelected(bool selected)
    {
        foreach (var columnItem in items)
            columnItem.IsSelected = selected;
    }

    /// <summary>
    /// Builds a new collection in row order, so selected appended rows are included after the field
    /// rows.
    /// </summary>
    public ExportApacheParquetColumnCollection GetSelectedColumns()
    {
        ExportApacheParquetColumnCollection parquetColumnCollection = [];
        foreach (var columnItem in items)
        {
            if (columnItem.IsSelected)
                parquetColumnCollection.Add(columnItem.ToDataContract());
        }

        return parquetColumnCollection;
    }

    /// <summary>
    /// Handlers are combined into the single changed delegate. Combining or removing a null handler
    /// leaves the delegate as it was.
    /// </summary>
    public void AddChangedHandler(EventHandler? handler) => changed = (EventHandler?)Delegate.Combine(changed, handler);

    public void RemoveChangedHandler(EventHandler? handler) => changed = (EventHandler?)Delegate.Remove(changed, handler);

    /// <summary>
    /// The sender is this control. e may be null when it is passed through from ColumnItem_Changed.
    /// </summary>
    private void OnChanged(EventArgs? e) => changed?.Invoke(this, e);
}
