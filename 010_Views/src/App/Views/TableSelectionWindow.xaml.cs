/*
 * Modal dialog for picking one table from a list, with optional groups, a title and an initial
 * selection. ShowPicker fills the fields through the setters before showing the dialog,
 * Window_Loaded hands them to the list control, and the choice reaches the caller through the ref
 * parameter only when the dialog closes with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
	internal sealed partial class TablePickerDialog : DialogWindowBase
	{
		private List<Table> tables;
		private Table selectedTable;
		private IList<Group> groups;
		private string title = string.Empty;

		public TablePickerDialog()
		{
			InitializeComponent();
		}
		#region Accessors

		public List<Table> GetTables()
		{
			return tables;
		}

		public void SetTables(List<Table> e)
		{
			tables = e;
		}

		public Table GetSelectedTable()
		{
			return selectedTable;
		}

		public void SetSelectedTable(Table e)
		{
			selectedTable = e;
		}

		public IList<Group> GetGroups()
		{
			return groups;
		}

		public void SetGroups(IList<Group> e)
		{
			groups = e;
		}

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string e)
		{
			title = e;
		}
		#endregion

		protected override void OnInitialized(System.EventArgs e)
		{
			base.OnInitialized(e);
			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			WpfUtil.RemoveWindowMaximizeButton(this);
			WpfUtil.RemoveWindowMinimizeButton(this);
			// The setters must have run before loading, since the tables are copied into a new
			// list of ModelObject here.
			TableList.LoadObjects(GetTables().Cast<ModelObject>().ToList(), GetGroups(), GetSelectedTable(), GetTitle());
			SetButtons();
		}

		private void ButtonsSelectionChanged(object sender, System.EventArgs e)
		{
			SetButtons();
		}

		private void TableListItemActivated(object sender, ObjectEventArgs<int> e)
		{
			AcceptButtonClick();
		}

		private void AcceptButtonClick(object sender, RoutedEventArgs e)
		{
			AcceptButtonClick();
		}

		private void ClearButtonClick(object sender, RoutedEventArgs e)
		{
			// Clearing accepts the dialog with no table, so ShowPicker returns true and sets the
			// caller's table to null.
			SetSelectedTable(null);
			DialogResult = true;
		}

		private void SetButtons()
		{
			SelectButton.IsEnabled = TableList.GetSelectedObject() != null;
		}

		private void AcceptButtonClick()
		{
			Table selectedTable = TableList.GetSelectedObject() as Table;
			// Without a selected table the dialog stays open, whether reached by the button or by
			// activating an item.
			if (selectedTable == null) {return;}
			this.SetSelectedTable(selectedTable);
			DialogResult = true;
		}

		public static bool ShowPicker(List<Table> tables, 
									  ref Table selectedTable, 
									  IList<Group> groups,
									  string title,
									  Window owner)
		{
			TablePickerDialog tableSelectionWindow = new TablePickerDialog();
			tableSelectionWindow.SetTables(tables);
			tableSelectionWindow.SetSelectedTable(selectedTable);
			tableSelectionWindow.SetGroups(groups);
			tableSelectionWindow.SetTitle(title);
			// Without an owner the dialog is parented to the main window.
			tableSelectionWindow.Owner = owner ?? AppContext2.GetMainWindow();
			TablePickerDialog window = tableSelectionWindow;
			// Closing the window without setting DialogResult makes ShowDialog return false, which
			// leaves the caller's table unchanged.
			bool result = window.ShowDialog().Value;
			if (result)
			{
				selectedTable = window.GetSelectedTable();
			}
			return result;
		}
	}
}
