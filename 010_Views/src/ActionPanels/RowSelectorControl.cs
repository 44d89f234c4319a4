/*
 * Lets the user type a one-based row number and jump to that row in the workspace table's grid.
 * SetWorkspaceTable moves the SelectionChanged subscription to the new table and resets the input
 * to 1. Each selection change, text edit or jump recomputes the warning and error messages, and
 * UpdateControls then sets visibility and enabled states from those messages. A row is out of
 * range when the number exceeds the grid's vve() value.
 */
using Microsoft.Win32;
using Morph.Controls.Workspace;
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using static ActionPanels.ResourceStrings;


namespace ActionPanels
{
	/// <summary>
	/// Lets the user go to a specified row of the workspace table.
	/// </summary>
	internal sealed partial class RowSelectorControl : UserControl, IActionEditor
	{
		public RowSelectorControl()
		{
			this.InitializeComponent();
		}


		private WorkspaceTableControl workspaceTable;



		#region Initialize


		public void SetWorkspaceTable(WorkspaceTableControl table)
		{
			int firstRow = 1;

			// Detaches from the previous table first so it stops calling back into this control; a
			// null table is accepted and leaves nothing subscribed.
			if (this.workspaceTable != null) { this.workspaceTable.SelectionChanged -= this.OnWorkspaceSelectionChanged; }
			this.workspaceTable = table;
			if (this.workspaceTable != null) { this.workspaceTable.SelectionChanged += this.OnWorkspaceSelectionChanged; }


			this.RefreshMessages();
			this.RowNumberInput.Value = (decimal)firstRow;
		}


		public void RefreshMessages()
		{
			// At most one message is set below, in priority order: a vve() of zero gives a range
			// error, then invalid output gives a warning, then an out-of-range number gives a
			// range error.
			this.OutputWarning.dje_zFGHFE84L_ejd = string.Empty;
			this.RangeError.dje_zFGHFE84L_ejd = string.Empty;

			if (this.workspaceTable != null && this.workspaceTable.ActiveAction != null)
			{
				if (this.GetDataGrid().vve() == 0)
                {
					this.RangeError.dje_zFGHFE84L_ejd = alk(-1450369134);
				}
				else if (!this.workspaceTable.ActiveAction.IsOutputValid)
				{
					this.OutputWarning.dje_zFGHFE84L_ejd = alk(-1450369115);
				}
				else if (this.RowNumberInput.Value.HasValue)
                {
					// Same as Value > vve(): with vve() of 10, an input of 11 gives 10 > 9 and an
					// error, while 10 gives 9 > 9 and passes.
					if (this.RowNumberInput.Value.Value - decimal.One > this.GetDataGrid().vve() - 1)
					{
						this.RangeError.dje_zFGHFE84L_ejd = alk(-1450370032) + 
							ContractsUtil.QuantityString(this.GetDataGrid().vve(),alk(-1450369996)) + alk(-1450327426);
					}
				}
			}

			this.UpdateControls();
		}


		private void OnWorkspaceSelectionChanged(object sender, EventArgs e)
		{
			this.RefreshMessages();
		}


		#endregion



		#region Events


		private void OnGoButtonClick(object sender, System.Windows.RoutedEventArgs e) { this.GoToRow(); }


		private void OnRowNumberKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				if (this.GoButton.IsEnabled) { this.GoToRow(); }
				// Return is marked handled even when Go is disabled, so the key goes no further.
				e.Handled = true;
			}
		}


		private void OnRowNumberTextChanged(object sender, TextChangedEventArgs e)
		{
			this.RangeError.dje_zFGHFE84L_ejd = string.Empty;

			if (string.IsNullOrEmpty(this.RowNumberInput.Text)) { return; }

			// Non-empty text that yields no Value gets its own error, separate from the range
			// error.
			if (!this.RowNumberInput.Value.HasValue)
			{
				this.RangeError.dje_zFGHFE84L_ejd = alk(-1450370006);
			}
			else if (this.workspaceTable != null && this.RowNumberInput.Value.Value - decimal.One > this.GetDataGrid().vve() - 1)
			{
				this.RangeError.dje_zFGHFE84L_ejd = alk(-1450370032) +
					ContractsUtil.QuantityString(this.GetDataGrid().vve(),alk(-1450369996)) + alk(-1450327426);
			}

			this.UpdateControls();
		}

		#endregion


		private void UpdateControls()
		{
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.OutputWarning.dje_zFGHFE84L_ejd), this.OutputWarning);
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.RangeError.dje_zFGHFE84L_ejd), this.RangeError);

			this.RowNumberInput.IsEnabled = (this.workspaceTable != null && this.GetDataGrid().vve() > 0);
			// Go needs a table, a value and no range error, so any range error message blocks the
			// jump.
			this.GoButton.IsEnabled = (this.workspaceTable != null && string.IsNullOrEmpty(this.RangeError.dje_zFGHFE84L_ejd) && this.RowNumberInput.Value.HasValue);
		}


		private void GoToRow()
		{
			if (!this.RowNumberInput.wxi().HasValue) { return; }
			// Numbers below 1 are ignored here, because the range checks only test the upper
			// bound.
			if (this.RowNumberInput.wxi().Value < 1) { return; }

			this.RangeError.dje_zFGHFE84L_ejd = string.Empty;
			// Subtracts one from the input, so row 1 is passed as 0.
			this.GetDataGrid().vvn(0, this.RowNumberInput.wxi().Value - 1);
			this.workspaceTable.Focus();
			this.UpdateControls();
		}



		private RowGrid GetDataGrid()
		{
			return this.workspaceTable.DataGrid;
		}


        public void OnLoaded(){}
    }
}
