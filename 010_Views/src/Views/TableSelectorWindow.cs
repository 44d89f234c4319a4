/*
 * Modal dialog that lets the user pick one table from a list, used through the static SelectTable
 * helper. The helper stores the list, the current choice and a filter text in fields before
 * ShowDialog. The Loaded handler passes them into the tableSelector control. OK and a double-click
 * both accept the selector's current table. Clear closes the dialog as accepted with no table. The
 * caller reads the result back from selectedTable after the dialog closes.
 */
using System;

namespace Views
{
	internal sealed partial class TableSelectorWindow : DialogWindow
	{
		private System.Collections.Generic.List<Morph.CSContracts.Table> tables;
		private Morph.CSContracts.Table selectedTable;
		private string filterText = string.Empty;

		public TableSelectorWindow()
		{
			this.InitializeComponent();
		}

		public System.Collections.Generic.List<Morph.CSContracts.Table> GetTables()
		{
			return this.tables;
		}

		public void SetTables(System.Collections.Generic.List<Morph.CSContracts.Table> value)
		{
			this.tables = value;
		}

		public Morph.CSContracts.Table GetSelectedTable()
		{
			return this.selectedTable;
		}

		public void SetSelectedTable(Morph.CSContracts.Table value)
		{
			this.selectedTable = value;
		}

		public string GetFilterText()
		{
			return this.filterText;
		}

		public void SetFilterText(string value)
		{
			this.filterText = value;
		}

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			// Manual sizing lets the user's resize via the grip take effect instead of the window
			// snapping back to its content size.
			base.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
			base.SizeToContent = System.Windows.SizeToContent.Manual;
			this.Background = (System.Windows.Media.Brush)this.FindResource((object)StringTable.GetString(-891087604));
		}

		private void HandleLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
			Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
			// The fields must be set before the window loads, since they are read only here.
			this.tableSelector.LoadTables(this.GetTables(), this.GetSelectedTable(), this.GetFilterText());
			this.UpdateOkButton();
		}

		private void HandleSelectionChanged(object sender, System.EventArgs e)
		{
			this.UpdateOkButton();
		}

		private void HandleTableDoubleClicked(object sender, ItemEventArgs<int> e)
		{
			this.AcceptSelection();
		}

		private void HandleOkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.AcceptSelection();
		}

		private void HandleClearClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.SetSelectedTable(null);
			// Clearing still counts as accepted, so SelectTable returns true and hands the caller
			// a null table.
			base.DialogResult = new System.Nullable<bool>(true);
		}

		private void UpdateOkButton()
		{
			this.okButton.IsEnabled = this.tableSelector.GetSelectedTable() != null;
		}

		private void AcceptSelection()
		{
			// Does nothing when the selector has no table, so the dialog stays open instead of
			// closing with an empty choice.
			if (this.tableSelector.GetSelectedTable() != null)
			{
				this.SetSelectedTable(this.tableSelector.GetSelectedTable());
				base.DialogResult = new System.Nullable<bool>(true);
			}
		}

		public static bool SelectTable(System.Collections.Generic.List<Morph.CSContracts.Table> tables, ref Morph.CSContracts.Table selectedTable, string filterText, System.Windows.Window owner)
		{
			TableSelectorWindow dialog = new TableSelectorWindow();
			dialog.SetTables(tables);
			dialog.SetSelectedTable(selectedTable);
			dialog.SetFilterText(filterText);
			// A null owner falls back to the window returned by AppContext.GetMainWindow.
			dialog.Owner = owner ?? AppContext.GetMainWindow();
			// Closing without setting DialogResult, for example through the close button, makes
			// ShowDialog return false, so Value does not throw here.
			bool accepted = dialog.ShowDialog().Value;
			if (accepted)
			{
				// The caller's variable is only overwritten on acceptance; after a cancel it keeps
				// the table it passed in.
				selectedTable = dialog.GetSelectedTable();
			}
			return accepted;
		}
	}
}
