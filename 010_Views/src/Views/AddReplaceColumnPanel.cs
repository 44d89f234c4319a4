/*
 * Edits an AddReplaceColumn step by letting the user either type a new column name or pick an
 * existing column of a MetaDataset. LoadColumn must run before anything else, because every other
 * member reads the stored column and dataset. The radio buttons decide which input control is
 * visible and which one the ColumnName property reads and writes. RecordChanges lists the
 * differences between the controls and the stored column, and ApplyChanges then writes them back.
 * Edits raise Changed or the name-changed handlers.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
	internal sealed partial class AddReplaceColumnPanel : UserControl
	{
		private AddReplaceColumn column;

		private MetaDataset dataset;

		private SelectionChangedHandler columnNameChanged;

		public AddReplaceColumnPanel()
		{
			InitializeComponent();
		}

		public void LoadColumn(AddReplaceColumn column, MetaDataset dataset)
		{
			this.column = column;
			this.dataset = dataset;
			RefreshView();
		}

		/// <summary>
		/// SetSelectionMode runs first so the ColumnName setter writes to the visible control.
		/// ColumnName is assigned last, after any Checked handler raised by SetSelectionMode has
		/// cleared it. When the dataset is not calculated, the mode cannot be switched and the
		/// new-name box is read-only.
		/// </summary>
		public void RefreshView()
		{
			SetSelectionMode(column.IsNewColumn);
			bool flag = MetaDataset.IsCalculated(dataset);
			NewColumnNameTextBox.IsReadOnly = !flag;
			NewColumnRadioButton.IsEnabled = flag;
			ExistingColumnRadioButton.IsEnabled = flag;
			ExistingColumnComboBox.Initialize(ClipboardHelper.Format(dataset, column.ColumnName), column.ColumnName);
			ColumnName = column.ColumnName;
		}

		public void RecordChanges(PropertyChangeList changes)
		{
			// Both checks compare the controls' current state with the stored column, so nothing
			// is recorded when the user made no edit.
			if (IsNewColumnSelected() != column.IsNewColumn)
			{
				changes.AddItemChange(column, ResourceStrings.Lookup(1419665019), column.IsNewColumn, IsNewColumnSelected());
			}
			if (ColumnName != column.ColumnName)
			{
				changes.AddItemChange(column, ResourceStrings.Lookup(1419672912), column.ColumnName, ColumnName);
			}
		}

		public void ApplyChanges()
		{
			column.IsNewColumn = IsNewColumnSelected();
			column.ColumnName = ColumnName;
		}

		/// <summary>
		/// The checks run in order and stop at the first failure. A new name must be present, then
		/// well formed, then unique in the dataset. originalName is passed to the uniqueness check
		/// along with the trimmed name.
		/// </summary>
		public bool ValidateColumnName(string originalName)
		{
			if (IsNewColumnSelected())
			{
				if (!ValidationHelper.ValidateRequired(NewColumnNameTextBox, ResourceStrings.Lookup(1419673030)))
				{
					return false;
				}
				if (!ValidationHelper.ValidateFormat(NewColumnNameTextBox, ResourceStrings.Lookup(1419673030)))
				{
					return false;
				}
				if (!ValidationHelper.ValidateUniqueColumnName(NewColumnNameTextBox, dataset, ColumnName, originalName))
				{
					return false;
				}
			}
			else if (!ExistingColumnComboBox.ValidateSelection(ResourceStrings.Lookup(1419664905)))
			{
				return false;
			}
			return true;
		}

		public string ColumnName
		{
			// A typed name is trimmed, so "  Sales " is read as "Sales". This keeps RecordChanges
			// from reporting a change that differs only in spaces.
			get
			{
				if (IsNewColumnSelected())
				{
					return NewColumnNameTextBox.Text.Trim();
				}
				return ExistingColumnComboBox.SelectedValue;
			}
			set
			{
				if (IsNewColumnSelected())
				{
					NewColumnNameTextBox.Text = value;
				}
				else
				{
					ExistingColumnComboBox.SelectedValue = value;
				}
			}
		}

		public bool IsNewColumnSelected()
		{
			return NewColumnRadioButton.IsChecked.Value;
		}

		public void SetSelectionMode(bool isNewColumn)
		{
			NewColumnRadioButton.IsChecked = isNewColumn;
			ExistingColumnRadioButton.IsChecked = !isNewColumn;
			WpfUtil.SetVisibility(isNewColumn, new UIElement[]
			{
				NewColumnNameTextBox
			});
			WpfUtil.SetVisibility(!isNewColumn, new UIElement[]
			{
				ExistingColumnComboBox
			});
		}

		/// <summary>
		/// The name is cleared first, in whichever control IsNewColumnSelected now reports, so a
		/// value from the other mode is not carried over.
		/// </summary>
		private void NewColumnRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			ColumnName = string.Empty;
			SetSelectionMode(true);
			OnChanged(EventArgs.Empty);
		}

		private void ExistingColumnRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			ColumnName = string.Empty;
			SetSelectionMode(false);
			OnChanged(EventArgs.Empty);
		}

		private void NewColumnNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnColumnNameChanged(new ConnectorErrorEventArgs(ColumnName));
		}

		private void ExistingColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OnColumnNameChanged(new ConnectorErrorEventArgs(ColumnName));
		}

		public void FocusNewColumn()
		{
			NewColumnRadioButton.Focus();
		}

		public event EventHandler Changed;

		/// <summary>
		/// Uses a lock-free compare-and-swap loop. If another thread replaced the delegate after it
		/// was read, CompareExchange returns that newer value, and the combine is retried on top of
		/// it.
		/// </summary>
		public void AddColumnNameChanged(SelectionChangedHandler handler)
		{
			SelectionChangedHandler current = columnNameChanged;
			while (true)
			{
				SelectionChangedHandler combined = (SelectionChangedHandler)Delegate.Combine(current, handler);
				SelectionChangedHandler previous = Interlocked.CompareExchange(ref columnNameChanged, combined, current);
				if ((object)previous == current)
				{
					return;
				}
				current = previous;
			}
		}

		/// <summary>
		/// Same retry loop as AddColumnNameChanged, removing the handler instead of adding it.
		/// </summary>
		public void RemoveColumnNameChanged(SelectionChangedHandler handler)
		{
			SelectionChangedHandler current = columnNameChanged;
			while (true)
			{
				SelectionChangedHandler remaining = (SelectionChangedHandler)Delegate.Remove(current, handler);
				SelectionChangedHandler previous = Interlocked.CompareExchange(ref columnNameChanged, remaining, current);
				if ((object)previous == current)
				{
					return;
				}
				current = previous;
			}
		}

		protected void OnChanged(EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		protected void OnColumnNameChanged(ConnectorErrorEventArgs e)
		{
			columnNameChanged?.Invoke(this, e);
		}
	}
}
