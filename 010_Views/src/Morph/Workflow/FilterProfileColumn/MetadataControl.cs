/*
 * Shows one column's metadata from an action's first output: its original name, its width, its
 * format selector and an optional note. ShowData looks up the column and stores it in MetaColumn,
 * and the other methods and the width handler do nothing until that lookup succeeds. Width edits
 * are limited to 25–1000 before they are written back to the column and reported to the work area.
 * ShowWidth refreshes the box without the edit handler attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;

namespace Morph.Workflow.FilterProfileColumn;

internal partial class MetadataControl : UserControl, IFilterHost
{
  #region Constructor(s)

  public MetadataControl()
  {
    InitializeComponent();
  }

  #endregion

  #region State accessors

  /// <summary>
  /// Set by ShowData and null when the column is not found. A null action returns before this is
  /// assigned, so the previous column stays.
  /// </summary>
  public MetaColumn MetaColumn { get; private set; }

  #endregion

  #region ShowData()

  public void ShowData(ActionBase action, string columnName)
  {
    if (action == null) { return; }

    // When no column matches, the method returns here and the fields keep showing whatever they
    // showed before.
    MetaColumn = ContractsUtil.GetMetaColumn(action.FirstOutput, columnName);

    if (MetaColumn == null) { return; }

    txtOriginalName.Text = MetaColumn.OriginalName;
    ShowWidth();
    cboFormat.SetWorkspaceTable(Global.WorkArea.FindTableControlByTable(action.Table));
    // The format selector works on a single column, bound to the workspace table control of the
    // action's table.
    cboFormat.Columns = [new WorkspaceTableColumn(columnName, action.Table, MetaColumn)];

    // The note label and text are visible only when the note is not empty.
    WpfUtil.SetVisibility(!string.IsNullOrEmpty(MetaColumn.Note), tbNote, txtNote);
    txtNote.Text = MetaColumn.Note;
  }

  #endregion

  #region ShowWidth()

  public void ShowWidth()
  {
    if (MetaColumn == null) { return; }

    // The handler is detached so that loading the stored width is not treated as a user edit that
    // would be written back and reported.
    ctlWidth.TextChanged -= ctlWidth_TextChanged;
    ctlWidth.Value = MetaColumn.Width;
    ctlWidth.TextChanged += ctlWidth_TextChanged;
  }

  #endregion

  #region Event handlers

  private void ctlWidth_TextChanged(object sender, TextChangedEventArgs e)
  {
    if (MetaColumn == null) { return; }

    if (ctlWidth.Value.HasValue)
    {
      int width = (int)ctlWidth.Value.Value;

      // The typed value is limited to 25–1000 before it is stored, so out-of-range input never
      // reaches the column.
      NumberUtil.MakeBetween(ref width, 25, 1000);

      MetaColumn.Width = width;

      // The work area is told of every accepted change, so the new width shows up in the table
      // view.
      Global.WorkArea.HandleTableColumnResized(MetaColumn);
    }
  }

#pragma warning disable IDE0060 // Argument 'sender' ist nie verwendet.
#pragma warning disable IDE1006 // Benennungen von Stilregeln
  private void btnResetWidth_Click(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006 // Benennungen von Stilregeln
#pragma warning restore IDE0060 // Argument 'sender' ist nie verwendet.
  {
    const int width = 80;

    // The handler is attached here, so the reset goes through ctlWidth_TextChanged like a typed
    // value and is stored and reported.
    ctlWidth.Value = width;
  }

  #endregion

  #region IFilterHost interface

  public void Cancel() { }

  #endregion

  #region Events

  public event EventHandler FilterApplied;

  protected virtual void OnFilterApplied()
  {
    FilterApplied?.Invoke(this, EventArgs.Empty);
  }

  #endregion
}
