/*
 * Shows a modal dialog that reads a one-based row number and selects that row in a data grid host.
 * One of two static entry points builds the dialog, stores the grid (and, in one case, the owning
 * workspace table), sets the owner and calls ShowDialog. On load the input defaults to 1, and a
 * notice appears only when the table's active action reports invalid output. The OK button and the
 * Return key both run the same routine, which rejects numbers past the grid's row count and
 * otherwise selects the row and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls.Workspace;

namespace Editors
{
    /// <summary>
    /// Prompts the user for a row number and selects that row in the action grid
    /// </summary>
    internal sealed partial class RepeatCountDialog : DialogWindowBase
    {
        private WorkspaceTableControl ComplexWorkspaceTableControl;
        private DataGridHost WorkspaceTableControl;

        public WorkspaceTableControl GetWorkspaceTable()
        {
            return ComplexWorkspaceTableControl;
        }

        private void SetWorkspaceTable(WorkspaceTableControl e)
        {
            ComplexWorkspaceTableControl = e;
        }

        public DataGridHost GetActionGrid()
        {
            return WorkspaceTableControl;
        }

        private void SetActionGrid(DataGridHost e)
        {
            WorkspaceTableControl = e;
        }

        public RepeatCountDialog()
        {
            InitializeComponent();
        }
        #region Window Event Handlers

        private void Window_Loaded(object e, RoutedEventArgs s)
        {
            const decimal defaultRow = 1;

            RepeatInput.Value = defaultRow;
            MessageText.Text = string.Empty;

            // The null-conditional check skips the notice when no workspace table was stored, as
            // with ShowForGrid, or when the table has no active action.
            if (!(GetWorkspaceTable()?.ActiveAction is null) && !GetWorkspaceTable().ActiveAction.IsOutputValid)
            {
                MessageText.Text = abfy(StringTable.bgw(1647225704));
            }

            // The notice line is made visible only when text was set above.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(MessageText.Text), MessageText);
        }
        #endregion

        #region Button Event Handlers

        private void OkButton_Click(object e, RoutedEventArgs s)
        {
            ApplyRowNumber();
        }

        #endregion

        #region Input Event Handlers

        private void Window_KeyDown(object e, KeyEventArgs s)
        {
            if (s.Key != Key.Return) return;

            ApplyRowNumber();
            // Marking the key as handled stops the Return press from being processed further once
            // the dialog has acted on it.
            s.Handled = true;
        }

        private void ApplyRowNumber()
        {
            // Returns without selecting anything when the input check reports failure.
            if (!RepeatInput.osu(abfy(StringTable.bgw(1647279191)), null)) return;

            // Both sides are shifted by one, so this is true exactly when the entered number
            // exceeds the row count: with 5 rows, 6 is rejected and 5 passes.
            if (RepeatInput.Value.Value - 1 > GetActionGrid().GetRowCount() - 1)
            {
                // An empty grid gets its own message; otherwise the row count is formatted into
                // the message as a quantity.
                var message =
                    GetActionGrid().GetRowCount() == 0
                        ? abfy(StringTable.bgw(1647168209))
                        : string.Format(abfy(StringTable.bgw(1647168177)),
                            Morph.CSContracts.Util.ContractsUtil.QuantityString(GetActionGrid().GetRowCount(),
                                abfy(StringTable.bgw(1647276346))));
                // The method refocuses the input and stops only when a message was produced; an
                // empty message lets execution continue to the selection.
                if (!string.IsNullOrEmpty(message))
                {
                    RepeatInput.Focus();
                    MessageBoxService.lro(message, this);
                    return;
                }
            }

            // Converts the one-based entry to a zero-based row index in column 0, so entering 3
            // selects row index 2.
            GetActionGrid().SelectCell(0, RepeatInput.osv().Value - 1);

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
        #endregion

        public static void ShowForTable(WorkspaceTableControl e,  Window s)
        {
            var nTable = new RepeatCountDialog();
            nTable.SetWorkspaceTable(e);
            nTable.SetActionGrid(e.DataGrid);
            nTable.Owner = s;
            nTable.ShowDialog();
        }


        /// <summary>
        /// No workspace table is stored here, so GetWorkspaceTable returns null and the load-time
        /// notice never appears.
        /// </summary>
        public static void ShowForGrid(DataGridHost e, Window s)
        {
            var nTable = new RepeatCountDialog();
            nTable.SetActionGrid(e);
            nTable.Owner = s;
            nTable.ShowDialog();
        }

    }
}
