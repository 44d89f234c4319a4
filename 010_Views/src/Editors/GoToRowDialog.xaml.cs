/*
 * Dialog content that lets the user type a 1-based row number and jump to that row in a workspace
 * table's grid. SetWorkspaceTable must be called first to supply the table; until then the grid is
 * never touched and the Go button stays disabled. UpdateMessages and the text-change handler fill
 * a message and a warning text. UpdateControls then derives visibility and enabled state from
 * those texts, and any warning disables Go. GoToRow selects the cell for the row and hands focus
 * to the table.
 */
namespace Editors {
    using Morph.Controls;
    using Morph.Controls.Workspace;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.ActionData;
    using Morph.CSContracts.Actions.Grids;
    using Morph.CSContracts.Grids;
    using Morph.CSContracts.PowerGrids;
    using Morph.CSContracts.Results;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Workspace;
    using Morph.Engine;
    using Morph.FSContracts;
    using Morph.Server.Sdk.Actions;
    using Morph.Server.Sdk.Model;
    using System.Diagnostics.CodeAnalysis;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    
    
    internal sealed partial class GoToRowDialog : System.Windows.Controls.UserControl, IDialogContent {
        
        /// <summary>
        /// Null until SetWorkspaceTable runs; UpdateMessages, UpdateControls and the text-change
        /// handler test it before touching the grid.
        /// </summary>
        private Morph.Controls.Workspace.WorkspaceTableControl tableControl;
        
        public GoToRowDialog() {
            this.InitializeComponent();
        }
        
        public void SetWorkspaceTable(Morph.Controls.Workspace.WorkspaceTableControl table) {
            // The table is stored before UpdateMessages so the checks there can reach the grid; 1
            // is then put into the box as the starting row.
            int rowNumber = 1;
            tableControl = table;
            this.UpdateMessages();
            this.RowNumberBox.Value = new decimal?(((decimal)(rowNumber)));
        }
        
        public void UpdateMessages() {
            MessageText.Text = string.Empty;
            WarningText.Text = string.Empty;
            // At most one text is set: output that is not valid gives the message, otherwise an
            // empty grid or an out-of-range number gives the warning.
            if (((this.tableControl != null) 
                        && (this.tableControl.ActiveAction != null))) {
                if ((this.tableControl.ActiveAction.IsOutputValid == false)) {
                    MessageText.Text = "Run the action first to populate the desired value into the grid.";
                }
                else {
                    if ((this.GetGrid().GetRowCount() == 0)) {
                        WarningText.Text = "There are no rows in the grid cause.";
                    }
                    else {
                        // Range check on the 1-based number. With 5 rows, entering 5 gives 4 > 4,
                        // which is false, so no warning appears; entering 6 gives 5 > 4 and the
                        // warning appears. Numbers below 1 pass this check and are stopped in
                        // GoToRow.
                        if (((this.RowNumberBox.Value.HasValue 
                                    && ((this.RowNumberBox.Value.Value - new decimal(1)) 
                                    > ((decimal)(this.GetGrid().GetRowCount() - 1)))))) {
                            WarningText.Text = ("The cause must be no greater than " 
                                        + (global::Morph.CSContracts.Util.ContractsUtil.QuantityString(this.GetGrid().GetRowCount(), "row") + ", i.e. the number of data rows in the grid."));
                        }
                    }
                }
            }
            this.UpdateControls();
        }
        
        private void OnGoButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            this.GoToRow();
        }
        
        private void OnRowNumberKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Return is marked handled whether or not Go is enabled, so the key goes no further up
            // the element tree.
            if ((e.Key == System.Windows.Input.Key.Return)) {
                if (this.GoButton.IsEnabled) { this.GoToRow(); }
                e.Handled = true;
            }
        }
        
        private void OnRowNumberTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            WarningText.Text = string.Empty;
            // Empty text only clears the warning and returns before UpdateControls, so the
            // controls keep their earlier state.
            if (string.IsNullOrEmpty(this.RowNumberBox.Text)) {
                return;
            }
            // No value means the box could not read its text as a number.
            if ((this.RowNumberBox.Value.HasValue == false)) {
                WarningText.Text = "The cause is not an integer.";
            }
            else {
                // Skipped while no table is set; otherwise this is the same bound as in
                // UpdateMessages, with the empty grid given its own warning.
                if (this.tableControl != null && ((this.RowNumberBox.Value.Value - new decimal(1)) 
                            > ((decimal)(this.GetGrid().GetRowCount() - 1)))) {
                    string warning;
                    if ((this.GetGrid().GetRowCount() == 0)) {
                        warning = "There are no rows in the grid cause.";
                    }
                    else {
                        warning = ("The cause must be no greater than " 
                                    + (global::Morph.CSContracts.Util.ContractsUtil.QuantityString(this.GetGrid().GetRowCount(), "row") + ", i.e. the number of data rows in the grid."));
                    }
                    WarningText.Text = warning;
                }
            }
            this.UpdateControls();
        }
        
        private void UpdateControls() {
            WpfUtil.SetVisibility((string.IsNullOrEmpty(this.MessageText.Text) == false), this.MessageText);
            WpfUtil.SetVisibility((string.IsNullOrEmpty(this.WarningText.Text) == false), this.WarningText);
            // The && order keeps GetGrid from running before a table is set. The message text does
            // not block Go; only a warning does.
            this.RowNumberBox.IsEnabled = ((this.tableControl != null) 
                        && (this.GetGrid().GetRowCount() > 0));
            this.GoButton.IsEnabled = ((((this.tableControl != null) 
                        && string.IsNullOrEmpty(this.WarningText.Text)) 
                        && this.RowNumberBox.Value.HasValue));
        }
        
        /// <summary>
        /// Enter reaches here only while Go is enabled; a missing integer or a row below 1 still
        /// stops it; row 1 selects index 0 in column 0.
        /// </summary>
        private void GoToRow() {
            if ((this.RowNumberBox.GetIntValue().HasValue == false)) {
                return;
            }
            if ((this.RowNumberBox.GetIntValue().Value < 1)) {
                return;
            }
            WarningText.Text = string.Empty;
            this.GetGrid().SelectCell(0, (this.RowNumberBox.GetIntValue().Value - 1));
            // Focus moves to the table so keyboard input goes to the grid after the jump.
            tableControl.Focus();
            this.UpdateControls();
        }
        
        private WorkspaceGrid GetGrid() {
            // Dereferences tableControl without a check, so each caller tests it for null first.
            return tableControl.DataGrid;
        }
        
        public void ResetState() {
        }
        
        /// <summary>
        /// Uses new to hide the inherited IsLoaded property with a method that always returns
        /// false.
        /// </summary>
        public new bool IsLoaded() {
            return false;
        }
        
        public double? GetMinimumWidth() {
            return null;
        }
        
        public double? GetMaximumWidth() {
            return null;
        }
    }
}
