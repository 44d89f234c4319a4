/*
 * Opens a modal dialog that moves a workspace table's grid to a one-based row number the user
 * types. Show builds the dialog and hands it the table control before showing it, so the load and
 * OK handlers can read the grid. On load the input defaults to row 1, and a note appears when the
 * table's active action has invalid output. The OK button or Return checks the number against the
 * count of displayed rows, then jumps the grid and closes the dialog.
 */
#region Using

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph.CSContracts.Util;
using Morph.Controls.Workspace;

using Sdk = Morph.Server.Sdk;
using Views;

#endregion

namespace AnalysisViews
{
  internal sealed partial class GoToRowDialog : DialogWindowBase
  {
    #region State

    WorkspaceTableControl tableControl;

    #endregion

    #region Constructor

    public GoToRowDialog()
    {
      InitializeComponent();
    }
    #endregion Constructor

    #region Properties

    public WorkspaceTableControl GetWorkspaceTable() { return tableControl; }
    void SetWorkspaceTableControl(WorkspaceTableControl value) { tableControl = value; }
    #endregion Properties

    #region Private

    PreviewDataGrid WorkspaceDataGrid
    {
      get { return this.GetWorkspaceTable().DataGrid; }
    }
    void OnLoaded(object sender, RoutedEventArgs e)
    {
      int rowIndex = 1;
      rowNumberInput.Value = rowIndex;

      textBlockStatus.Text = string.Empty;
      if (GetWorkspaceTable() != null && GetWorkspaceTable().ActiveAction != null && (! GetWorkspaceTable().ActiveAction.IsOutputValid))
      {
        textBlockStatus.Text = Sdk.Resources.Panels.SelectTheAppropriateRecordToEditNote;
      }
      // The status line is visible only when the load step gave it text.
      WpfUtil.SetVisibility(! string.IsNullOrEmpty(textBlockStatus.Text), textBlockStatus);
    }
    void OnClickOk(object sender, RoutedEventArgs e)
    {
      OnOkButton();
    }
    void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        OnOkButton();

        // Marks Return as handled so nothing else reacts to that key press.
        e.Handled = true;
      }
    }
    void OnOkButton()
    {
      //
      // Number must be non-negative
      //
      if (! rowNumberInput.ValidateIntegralMinimumInclusiveMaximumInclusive(Sdk.Resources.Errors_Cs.RowNumberMustBeANonNegativeInteger, null))
      {
        return;
      }

      // Both sides are shifted by one, so this means value > count: with 10 rows, 11 is rejected
      // and 10 is accepted.
      if (rowNumberInput.Value.Value - 1 > WorkspaceDataGrid.NumberOfDisplayedItems() - 1)
      {
        // With no rows there is no valid upper bound, so a different message is shown.
        string msg = (WorkspaceDataGrid.NumberOfDisplayedItems() == 0)
          ? Sdk.Resources.Panels.TheGridDoesNotContainAnyRecordsToWhichYouCanNavigate
          : string.Format(Sdk.Resources.Panels.ValueMustBeLessThanOrEqualTo, ContractsUtil.QuantityString(WorkspaceDataGrid.NumberOfDisplayedItems(), Sdk.Resources.Panels.NRows));

        if (! string.IsNullOrEmpty(msg))
        {
          rowNumberInput.Focus();
          msg.Notify(this);
          return;
        }
      }

      // Turns the one-based input into a zero-based index, so row 1 becomes record 0.
      WorkspaceDataGrid.GoToRecord(0/*notification*/, rowNumberInput.RawValue().Value - 1);

      // In WPF, setting DialogResult closes the modal window.
      DialogResult = true;
    }
    #endregion Private

    #region Static

    public static void Show(WorkspaceTableControl workspaceTableControl, Window owner)
    {
      //
      // Dialog
      //
      GoToRowDialog dialog = new GoToRowDialog();
      // Must be set before ShowDialog, because the handlers read the table.
      dialog.SetWorkspaceTableControl(workspaceTableControl);
      dialog.Owner = owner;
      dialog.ShowDialog();
    }

    #endregion Static
  }
}
