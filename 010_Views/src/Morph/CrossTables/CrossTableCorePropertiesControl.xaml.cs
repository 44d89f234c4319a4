using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Morph.CrossTables;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.CrossTables;

/// <summary>
/// CrossTableCorePropertiesControl.xaml 的交互逻辑
/// </summary>
internal partial class CrossTableCorePropertiesControl : System.Windows.Controls.UserControl, IDisposable
{
  public event EventHandler PropertyChanged;

  public CrossTableCore CrossTableCore { get; private set; }

  public MetaDataset MetaDataset { get; private set; }

  /// <summary>
  /// Constructor.
  /// </summary>
  public CrossTableCorePropertiesControl()
  {
    InitializeComponent();
    // The page gives these boxes no options; they take the enum's members in order, as their selected index is cast to the enum.
    rsRowsSortOrder.SetEnumOptionsExcept<SortOrder>(null);
    rsColumnsSortOrder.SetEnumOptionsExcept<SortOrder>(null);
  }

  /// <summary>
  /// Initializes the control.
  /// </summary>
  public void Initialize(CrossTableCore crossTableCore, MetaDataset mds)
  {
    CrossTableCore = crossTableCore;
    MetaDataset = mds;
  }

  /// <summary>
  /// A PropertyChanged event will be raised when some aspect of this control was changed.
  /// </summary>
  /// <param name="e"></param>
  protected void OnPropertyChanged(EventArgs e)
  {
    PropertyChanged?.Invoke(this, e);
  }

  /// <summary>
  /// Disposes the control by closing the CT metrics control.
  /// </summary>
  public void Dispose()
  {
    // Closing the metrics control is the only cleanup this control performs.
    ctlMetrics.Close();
  }

  /// <summary>
  /// Displays the properties of the cross table core.
  /// </summary>
  public void ShowProperties()
  {
    // Nothing is shown until Initialize has provided both the core and the dataset.
    if (CrossTableCore == null || MetaDataset == null)
    {
      return;
    }

    // Show an advisory label about the pre-validation if the dataset is not in memory.
    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!MetaDataset.IsCalculated(MetaDataset), lblPrevalidation);

    // Control for rows/columns
    ctlRows.SetMetaDataset(MetaDataset);

    // Rows
    Rows = CrossTableCore.Rows;
    AddRowWithColumnTotals = CrossTableCore.AddRowWithColumnTotals;
    SortRows = CrossTableCore.SortRows;
    // The current sort column is passed in along with the dataset, and it is also the value to
    // select.
    cboRowsSortColumn.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(MetaDataset, CrossTableCore.RowsSortColumn), CrossTableCore.RowsSortColumn, false);
    RowsSortAggregation = CrossTableCore.RowsSortAggregation;
    RowsSortOrder = CrossTableCore.RowsSortOrder;

    // Columns
    this.ctlColumns.SetDataset(MetaDataset);
    Columns = CrossTableCore.Columns;
    AddColumnWithRowTotals = CrossTableCore.AddColumnWithRowTotals;
    SortColumns = CrossTableCore.SortColumns;
    ColumnsSortOrder = CrossTableCore.ColumnsSortOrder;

    // Metrics
    ctlMetrics.SetMetaDataset(MetaDataset);
    // The metrics control receives the dataset and core before the metrics themselves are
    // assigned.
    ctlMetrics.CrossTableCore = CrossTableCore;
    Metrics = CrossTableCore.Metrics;

    // Sorting
    SetAvailabilityOfControls();
  }

  /// <summary>
  /// Checks whether there are unapplied property control changes.
  /// </summary>
  /// <returns>true of there are unapplied changes</returns>
  public bool HasPropertyChanges(CrossTableCore prevCrossTableCore)
  {
    if (CrossTableCore == null || MetaDataset == null)
    {
      return false;
    }

    // Check the metrics first, so we can opt out of comparing all the rest
    // in this control if there are unapplied changes in the metrics.
    bool hasChangesInMetrics = !Metrics.SequenceEqual(prevCrossTableCore.Metrics, new CrossTableMetricComparer());
    // Rows are compared with CrossTableRowsColumnComparer, but the column names use the default
    // element equality of SequenceEqual.
    bool hasChanges = hasChangesInMetrics || !Rows.SequenceEqual(prevCrossTableCore.Rows, new CrossTableRowsColumnComparer()) ||
      AddRowWithColumnTotals != prevCrossTableCore.AddRowWithColumnTotals
      || SortRows != prevCrossTableCore.SortRows || !Columns.SequenceEqual(prevCrossTableCore.Columns) || AddColumnWithRowTotals != prevCrossTableCore.AddColumnWithRowTotals
      || SortColumns != prevCrossTableCore.SortColumns;

    // The sort column, aggregation and order are compared only while row sorting is on. When it is
    // off, Apply resets them, so differences there are not reported.
    if (!hasChanges && SortRows)
    {
      hasChanges = RowsSortColumn != prevCrossTableCore.RowsSortColumn || RowsSortAggregation != prevCrossTableCore.RowsSortAggregation
        || RowsSortOrder != prevCrossTableCore.RowsSortOrder;
    }

    if (!hasChanges && SortColumns)
    {
      hasChanges = ColumnsSortOrder != prevCrossTableCore.ColumnsSortOrder;
    }

    if (!hasChanges && hasChangesInMetrics)
    {
      // Metric differences alone count as an unapplied change only when the previous core had a
      // metric other than the first selected.
      hasChanges = prevCrossTableCore.SelectedMetricIndex != 0;
    }

    return hasChanges;
  }

  /// <summary>
  /// Validates the CT properties.
  /// </summary>
  /// <returns>true if no errors found</returns>
  public bool Validate()
  {
    // A control that was never initialized has nothing to check and passes validation.
    if (CrossTableCore != null && MetaDataset != null)
    {
      // Validate rows/columns
      if (!ctlRows.Validate(SelectRowsTab))
      {
        return false;
      }

      // Validate when rows sort is on that a sort column was selected
      if (SortRows && !cboRowsSortColumn.ValidateRequired(ResourceStrings.ResolveString(548595226), SelectRowsTab))
      {
        return false;
      }

      // Validate columns
      if (!ctlColumns.Validate(SelectColumnsTab))
      {
        return false;
      }

      // Validate metrics
      if (!ctlMetrics.Validate(SelectMetricsTab))
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Applies the cross table ctlProperties to the core.
  /// </summary>
  public bool Apply()
  {
    // Process the rows
    CrossTableCore.Rows = Rows;
    CrossTableCore.AddRowWithColumnTotals = AddRowWithColumnTotals;
    CrossTableCore.SortRows = SortRows;
    // With row sorting off, the stored sort settings go back to an empty column, Key aggregation
    // and Ascending order.
    if (CrossTableCore.SortRows)
    {
      CrossTableCore.RowsSortColumn = RowsSortColumn;
      CrossTableCore.RowsSortAggregation = RowsSortAggregation;
      CrossTableCore.RowsSortOrder = RowsSortOrder;
    }
    else
    {
      CrossTableCore.RowsSortColumn = string.Empty;
      CrossTableCore.RowsSortAggregation = default(PivotAggregation);
      CrossTableCore.RowsSortOrder = SortOrder.Ascending;
    }

    // Process the columns
    CrossTableCore.Columns = Columns;
    CrossTableCore.AddColumnWithRowTotals = AddColumnWithRowTotals;
    CrossTableCore.SortColumns = SortColumns;
    // Unlike the rows, the columns sort order is left at its previous value when column sorting is
    // turned off.
    if (CrossTableCore.SortColumns)
    {
      CrossTableCore.ColumnsSortOrder = ColumnsSortOrder;
    }

    // Process the metrics
    if (!Metrics.SequenceEqual(CrossTableCore.Metrics, new CrossTableMetricComparer()))
    {
      // The selection is kept by index only when that index exists in both lists and both entries
      // have the same column name. For example, with index 1 and old metrics [A, B] and new [A,
      // B'], where B' is on the same column as B, the new B' object becomes the selected metric.
      if (!CollectionUtil.IsListNullOrEmpty(CrossTableCore.Metrics) && NumberUtil.IsBetween(CrossTableCore.SelectedMetricIndex, 0, Metrics.Count - 1) &&
        CrossTableCore.Metrics[CrossTableCore.SelectedMetricIndex].ColumnName == Metrics[CrossTableCore.SelectedMetricIndex].ColumnName)
      {
        // The selected metric is still the same, so keep it selected after the metrics have been replaced with new values.
        CrossTableCore.Metrics = Metrics;
        CrossTableCore.Metric = Metrics[CrossTableCore.SelectedMetricIndex];
      }
      else
      {
        // The metric is read before Metrics is replaced so it can be assigned again afterwards.
        CrossTableMetric prevCrossTableMetric = CrossTableCore.Metric;

        // Set the new metrics, and if there was a selected CT metric, keep that one selected.
        CrossTableCore.Metrics = Metrics;
        if (prevCrossTableMetric != null)
        {
          CrossTableCore.Metric = prevCrossTableMetric;
        }
      }
    }

    return true;
  }

  /// <summary>
  /// Refreshes the ctlProperties.
  /// </summary>
  public void Revert()
  {
    // Reverting reloads every control from the core, discarding any edits that were not applied.
    ShowProperties();
  }

  /// <summary>
  /// Sets whether certain controls should be visible by looking at whether sorting was on,
  /// showing then the sort controls.
  /// </summary>
  private void SetAvailabilityOfControls()
  {
    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(SortRows, tbRowsSortColumn, cboRowsSortColumn, cboRowsSortAggregation, btnRemoveSortColumn,
      tbRowsSortOrder, rsRowsSortOrder);
    Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(SortColumns, tbColumnsSortOrder, rsColumnsSortOrder);
  }

  /// <summary>
  /// Gets/sets the rows.
  /// </summary>
  private CrossTableRowsColumnCollection Rows
  {
    get
    {
      return ctlRows.Rows;
    }

    set
    {
      ctlRows.Rows = value;
    }
  }

  /// <summary>
  /// Gets/sets whether to add a row with totals for the columns.
  /// </summary>
  private bool AddRowWithColumnTotals
  {
    get
    {
      // Reading Value requires the check box to be checked or unchecked. A null (indeterminate)
      // state would throw here.
      return chkAddRowWithColumnTotals.IsChecked.Value;
    }

    set
    {
      chkAddRowWithColumnTotals.IsChecked = value;
    }
  }

  /// <summary>
  /// Gets/sets whether to sort rows.
  /// </summary>
  private bool SortRows
  {
    get
    {
      return chkSortRows.IsChecked.Value;
    }

    set
    {
      chkSortRows.IsChecked = value;
    }
  }

  /// <summary>
  /// Gets the column to sort on.
  /// </summary>
  private string RowsSortColumn
  {
    get
    {
      return cboRowsSortColumn.SelectedValue;
    }
  }

  /// <summary>
  /// Gets/sets the sort aggregation.
  /// </summary>
  private PivotAggregation RowsSortAggregation
  {
    get
    {
      return cboRowsSortAggregation.SelectedEnumValue<PivotAggregation>();
    }

    set
    {
      cboRowsSortAggregation.Initialize(value);
    }
  }

  /// <summary>
  /// Gets/sets the sort direction.
  /// </summary>
  private SortOrder RowsSortOrder
  {
    get
    {
      // The selected radio button index is cast straight to SortOrder, so the button order must
      // match the enum's numeric values.
      return (SortOrder)rsRowsSortOrder.SelectedIndex;
    }

    set
    {
      rsRowsSortOrder.SelectedIndex = (int)value;
    }
  }

  /// <summary>
  /// Gets/sets the columns.
  /// </summary>
  private StringCollection Columns
  {
    get
    {
      return ctlColumns.GetFieldNames();
    }

    set
    {
      ctlColumns.SetFieldNames(value);
    }
  }

  /// <summary>
  /// Gets/sets whether to add a column with totals for the rows.
  /// </summary>
  private bool AddColumnWithRowTotals
  {
    get
    {
      return chkAddColumnWithRowTotals.IsChecked.Value;
    }

    set
    {
      chkAddColumnWithRowTotals.IsChecked = value;
    }
  }

  /// <summary>
  /// Gets/sets whether to sort columns.
  /// </summary>
  private bool SortColumns
  {
    get
    {
      return chkSortColumns.IsChecked.Value;
    }

    set
    {
      chkSortColumns.IsChecked = value;
    }
  }

  /// <summary>
  /// Gets/sets the sort direction.
  /// </summary>
  private SortOrder ColumnsSortOrder
  {
    get
    {
      return (SortOrder)rsColumnsSortOrder.SelectedIndex;
    }

    set
    {
      // The enum value is used as the button index, which relies on the same order as the getter.
      rsColumnsSortOrder.SelectedIndex = (int)value;
    }
  }

  /// <summary>
  /// Gets/sets the metrics.
  /// </summary>
  private CrossTableMetricCollection Metrics
  {
    get
    {
      return ctlMetrics.Metrics;
    }

    set
    {
      ctlMetrics.Metrics = value;
    }
  }

  private void chkSortRows_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private void chkSortColumns_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e)
  {
    SetAvailabilityOfControls();
  }

  private void btnRemoveSortColumn_Click(object sender, System.Windows.RoutedEventArgs e)
  {
    // Setting the index to -1 clears the sort column. If row sorting stays on, Validate will then
    // report it as missing.
    cboRowsSortColumn.SelectedIndex = -1;
  }

  private void ctlMetrics_PropertyChanged(object sender, EventArgs e)
  {
  }

  private void ctlMetrics_CollectionChanged(object sender, EventArgs e)
  {
  }

  /// <summary>
  /// Selects one of the tabs by looking at the legend tag.
  /// </summary>
  /// <param name="tag">legend tag</param>
  public void SelectTabByLegendTag(ColumnBinding tag)
  {
    if (tag == null)
    {
      return;
    }

    // Legend tags of any other data type leave the current tab selected.
    switch (tag.GetDataType())
    {
      case ColumnDataType.Rows:
        SelectRowsTab();
        break;

      case ColumnDataType.Columns:
        SelectColumnsTab();
        break;

      case ColumnDataType.Metrics:
        SelectMetricsTab();
        break;
    }
  }

  /// <summary>
  /// Selects the rows tab.
  /// </summary>
  public void SelectRowsTab()
  {
    tabControl.SelectedItem = tbiRows;
    // Pending dispatcher work is processed so that the tab switch takes effect before the caller
    // continues, for example before a validation message is shown.
    DispatcherUtils.DoEvents();
  }

  /// <summary>
  /// Selects the columns tab.
  /// </summary>
  public void SelectColumnsTab()
  {
    tabControl.SelectedItem = tbiColumns;
    DispatcherUtils.DoEvents();
  }

  /// <summary>
  /// Selects the metrics tab.
  /// </summary>
  public void SelectMetricsTab()
  {
    tabControl.SelectedItem = tbiMetrics;
    DispatcherUtils.DoEvents();
  }
}
