/*
 * Lets the user pick values of a column and either keep or remove those rows, then records this as
 * a selection filter action. ShowData disposes the value list's previous load through Cancel
 * before initializing it for the new column with an empty selection. While the value list is
 * processing, the keep/remove choice and the filter button are disabled. Apply raises
 * FilterApplied after adding the action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;

namespace Morph.Workflow.FilterProfileColumn;

internal partial class SelectionFilterControl : UserControl, IFilterHost
{
  #region Constructor(s)

  public SelectionFilterControl()
  {
    InitializeComponent();

    ctlValues.SetListAutoSize();
  }

  /// <summary>
  /// This hides UserControl.Focus and is reached only through a reference typed as this class. It
  /// moves focus to the value list.
  /// </summary>
  public new void Focus()
  {
    ctlValues.Focus();
  }

  #endregion

  #region ShowData()

  private string _columnName = string.Empty;
  private MetaDataset _mds;

  public void ShowData(ActionBase action, string columnName)
  {
    // The previous value list work is disposed before the list is set up again for the new column.
    Cancel();

    _mds = action.FirstOutput;
    _columnName = columnName;

    // With no column name, the list stays disposed and is not set up again.
    if (string.IsNullOrEmpty(_columnName)) { return; }

    var columnFormat = ContractsUtil.GetColumnFormat(_mds, _columnName);

    // The list starts with an empty selection.
    var selectedCells = new CellSet();
    ctlValues.Initialize(selectedCells, _mds, _columnName, columnFormat);
  }

  #endregion

  #region Cancel()

  public void Cancel()
  {
    ctlValues.Dispose();
  }
  #endregion

  #region Control state accessors

  bool RemoveSelectedValues
  {
    // Option index 1 means remove the selected values; 0 means keep them.
    get => rsKeepRemove.SelectedIndex == 1;
    set => rsKeepRemove.SelectedIndex = value ? 1 : 0;
  }

  #endregion

  #region IFilterHost interface

  public void Apply()
  {
    // The action takes the values currently chosen in the list together with the keep/remove mode.
    ActionAccelerator.AddSelectionFilterAction(_columnName, ctlValues.Values, RemoveSelectedValues);

    OnFilterApplied();
  }

  #endregion

  #region Event handlers

  private void ctlValues_ProcessingStarted(object sender, EventArgs e)
  {
    // The controls stay disabled until ProcessingCompleted, so a filter cannot be applied while
    // the value list is still processing.
    WpfUtil.EnableControls(false, rsKeepRemove, btnFilter);
  }

  private void ctlValues_ProcessingCompleted(object sender, EventArgs e)
  {
    WpfUtil.EnableControls(true, rsKeepRemove, btnFilter);
  }

#pragma warning disable IDE1006 // Benennungen von Stilregeln
  private void btnFilter_Click(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Benennungen von Stilregeln
  {
    Apply();
  }

  #endregion

  #region Events

  public event EventHandler FilterApplied;

  protected virtual void OnFilterApplied()
  {
    FilterApplied?.Invoke(this, EventArgs.Empty);
  }

  #endregion
}
