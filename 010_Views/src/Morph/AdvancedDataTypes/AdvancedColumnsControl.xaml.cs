using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.AdvancedDataTypes
{
	internal partial class AdvancedColumnsControl : UserControl
	{
		#region Constructors

		public AdvancedColumnsControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Sets the flag first so each checkbox change made below does not raise its own
		/// DataChanged; one event is raised at the end instead.
		/// </summary>
		private void SelectAll()
		{
			_suppressDataChanged = true;

			if (_limitedMode)
				lstColumns.SelectAll();
			else if (_items != null)
			{
				foreach (var item in _items)
				{
					if (!item.IsSelected)
					{
						item.IsSelected = true;
						// Only newly checked items get a default type, so a column the user
						// already configured keeps its settings.
						SetDefaultDataType(item);
					}
				}
			}
			// The flag has to be cleared before OnDataChanged, or later single checkbox clicks
			// would be ignored.
			_suppressDataChanged = false;
			OnDataChanged(EventArgs.Empty);
		}

		private void UnselectAll()
		{
			_suppressDataChanged = true;
			if (_limitedMode)
				lstColumns.UnselectAll();
			else if (_items != null)
			{
				foreach (var item in _items)
				{
					item.IsSelected = false;
				}
			}
			_suppressDataChanged = false;
			OnDataChanged(EventArgs.Empty);
		}

		private void btnEdit_Click(object sender, RoutedEventArgs e)
		{
			var item = (ColumnItem) ((Button) sender).Tag;
			EditItem(item);
		}

		private void chkIsSelected_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			// In limited mode the checkboxes are not shown, and during bulk select or unselect the
			// caller raises a single DataChanged itself.
			if (_limitedMode || _suppressDataChanged)
				return;

			try
			{
				var cb = (CheckBox) sender;
				// Checking a column fills in a guessed data type; unchecking leaves its settings
				// as they are, so rechecking restores them.
				if (cb.IsChecked.Value)
					SetDefaultDataType((ColumnItem) cb.Tag);
				OnDataChanged(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		#endregion

		#region Event handling

		private void lnkSelectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectAll();
		}

		private void lnkUnselectAll_Click(object sender, RoutedEventArgs e)
		{
			UnselectAll();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Calculated datasets get the normal mode: one row per dataset field plus the defined
		/// columns that match no field. Anything else gets the limited list of defined columns
		/// only.
		/// </summary>
		public void Initialize(AdvancedColumnCollection advancedColumns, MetaDataset metaDataset)
		{
			Clear();
			_metaDataset = metaDataset;
			// if the columns are taken from fields of the given meta dataset then we show the dataset's field list
			// by default, and select those columns that are defined
			if (MetaDataset.IsCalculated(metaDataset))
			{
				var fieldNames = metaDataset.Dataset.FieldNames.ToList();
				for (var i = 0; i <= fieldNames.Count - 1; i++)
				{
					var fsFieldName = fieldNames[i];
					// SingleOrDefault throws if two defined columns share a name, so names in
					// advancedColumns must be unique.
					var advCol = advancedColumns.SingleOrDefault(d => d.Name == fsFieldName);
					if (advCol != null)
					{
						// there is a defined advanced column with the same name like this field name
						// we make this column selected by default
						_items.Add(
							ColumnItem.GetColumn(
								advCol,
								_dialect,
								true,
								false,
								i));
					}
					else
					{
						// there is no defined advanced column with the same name like this field name
						_items.Add(new ColumnItem(
							fsFieldName,
							false,
							string.Empty,
							string.Empty,
							new DataTypePropertyValueCollection(),
							false,
							false,
							string.Empty,
							false,
							false,
							_dialect != null,
							false,
							i));
					}
				}

				// Defined columns with no matching field are added as missing (the last GetColumn
				// argument), so SetDefaultDataType never guesses a type from a field index they do
				// not have.
				var fieldNamesSet = new HashSet<string>(fieldNames);
				// now add advanced columns that do not correspond to any existing fields
				foreach (var advCol in advancedColumns)
				{
					if (!fieldNamesSet.Contains(advCol.Name))
						_items.Add(ColumnItem.GetColumn(
							advCol,
							_dialect,
							true,
							true));
				}

				// ItemsSource is set only after the list is filled. LimitedMode is set last
				// because its setter just swaps which panel is visible.
				ctlItems.ItemsSource = _items;
				LimitedMode = false;
			}
			// if the columns are originated from something other than a calculated dataset then we show
			// only those columns that are defined, in a limited list
			else
			{
				foreach (var advCol in advancedColumns)
					_items.Add(ColumnItem.GetColumn(advCol, _dialect, true));
				lstColumns.ItemsSource = _items;
				SetLimitedModeButtonsAvailability();
				LimitedMode = true;
			}
		}

		public void SelectColumns(HashSet<string> selectedColumnNames)
		{
			foreach (var ac in _items)
			{
				if (selectedColumnNames.Contains(ac.ColumnName))
				{
					ac.IsSelected = true;
					SetDefaultDataType(ac);
				}
				else
					ac.IsSelected = false;
			}
			OnDataChanged(EventArgs.Empty);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public void Reset()
		{
			foreach (var item in _items)
			{
				// The limited list has no dataset fields to suggest from, so its saved types stay.
				if (_limitedMode) break;
				// A missing column gets no new suggestion, so it keeps its saved type.
				if (item.IsMissing) continue;

				item.DataTypeName = string.Empty;
				item.IsUnknown = false;
				SetDefaultDataType(item);
			}
			OnDataChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Only fills in a type when the column has none, is not custom and the dialect is known.
		/// Any existing user choice is left untouched.
		/// </summary>
		private void SetDefaultDataType(ColumnItem item)
		{
			// Recomputed every time, so a column marked unknown or a missing dialect keeps the
			// edit button disabled.
			item.IsEditable = _dialect != null && !item.IsUnknown;
			if (!string.IsNullOrEmpty(item.DataTypeName) || item.IsCustom || !item.IsEditable)
				return;

			// no data type specified yet, but this is a known SQL dialect
			// so specify some wild guest about the data type here
			item.IsCustom = false;
			item.Definition = string.Empty;
			item.IsNotNull = false;
			item.IsUnique = false;

			// Missing columns have no field to inspect. They are reset to empty settings but get
			// no guessed type.
			if (item.IsMissing)
				return;

			// for calculated datasets we take a guest at the data type of the column and save the result
			// but this only makes sense if a column is indeed defined
			var columnType = ContractsUtil.SuggestColumnType(_metaDataset.Dataset, item.FieldIndex);
			var dataTypeDefinition = _dialect.GetTableColumnDefaultType(columnType);

			item.DataTypeName = dataTypeDefinition.DataType.Name;
			item.PropertyValues = dataTypeDefinition.PropertyValues;
			item.SqlExpression = AdvancedColumn.GetSqlExpression(
				_dialect,
				false,
				string.Empty,
				item.DataTypeName,
				item.PropertyValues,
				item.IsNotNull,
				item.IsUnique);
		}

		private void EditItem(ColumnItem item)
		{
			try
			{
				// if this is an unknown SQL dialect then we cannot edit the column in the GUI because
				// most likely it will screw up a lot of things
				// you can still edit the unknown column in the text editing mode
				if (_dialect == null)
					return;

				// if it's not editable do nothing
				// this can happen if the dialect is undefined
				if (!item.IsEditable)
					return;

				// The dialog edits clones so Cancel leaves the real items unchanged. Only
				// selected, editable columns can be stepped through.
				var items = _items
					.Where(d => d.IsEditable && d.IsSelected)
					.Select(d => d.Clone())
					.ToList();

				if (AdvancedColumnsDialog.ShowAdvancedColumnsDialog(items.SingleOrDefault(d => d.ColumnName == item.ColumnName), items, _dialect, Window.GetWindow(this)))
				{
					// take each changed item and replace the inner definition item with its changed version
					foreach (var changedItem in items)
					{
						// Matching is by ColumnName, so column names must be unique within _items.
						var originalItem = _items.SingleOrDefault(d => d.ColumnName == changedItem.ColumnName);
						changedItem.Apply(originalItem);
					}

					if (_limitedMode)
						WpfUtil.RefreshItemsControl(lstColumns);
					OnDataChanged(EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				Global.HandleException(ex, Localizer.Localize("Error when showing advanced columns dialog"));
			}
		}

		public bool Validate()
		{
			if (CollectionUtil.IsListNullOrEmpty(AdvancedColumns))
			{
				Focus();
				MessageDisplay.ShowError(Localizer.Localize("No columns have been selected or specified"), this);
				return false;
			}
			return true;
		}

		#endregion

		#region Public properties

		public AdvancedColumnCollection AdvancedColumns
		{
			get
			{
				// returns a concatenation of all advanced columns that are checked and sets their
				// corresponding data types
				var advancedColumns = new AdvancedColumnCollection();
				if (!CollectionUtil.IsListNullOrEmpty(_items))
				{
					foreach (var item in _items)
					{
						// if we are not in the limited mode then we need only selected columns
						// otherwise all columns are selected by default
						if (!item.IsSelected && !LimitedMode)
							continue;
						if (item.IsCustom)
							advancedColumns.Add(new AdvancedColumn(item.ColumnName, item.Definition));
						else
						{
							advancedColumns.Add(new AdvancedColumn(item.ColumnName, item.DataTypeName, item.PropertyValues, item.IsNotNull, item.IsUnique));
						}
					}
				}

				return advancedColumns;
			}
		}

		public HashSet<string> SelectedColumnNames
		{
			get
			{
				var columnNames = new HashSet<string>();
				if (!CollectionUtil.IsListNullOrEmpty(_items))
				{
					foreach (var item in _items)
					{
						if (!item.IsSelected)
							continue;
						columnNames.Add(item.ColumnName);
					}
				}
				return columnNames;
			}
		}

		public bool LimitedMode
		{
			get => _limitedMode;
			set
			{
				_limitedMode = value;
				WpfUtil.SetVisibility(!_limitedMode, bdrNormal);
				WpfUtil.SetVisibility(_limitedMode, pnlLimited);
			}
		}

		private void lstColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetLimitedModeButtonsAvailability();
		}

		private void lstColumns_ItemDoubleClick(object sender, ObjectEventArgs e)
		{
			EditItem((ColumnItem) e.Object);
		}

		private void btnEditLimited_Click(object sender, RoutedEventArgs e)
		{
			var item = (ColumnItem) lstColumns.SelectedItem;
			EditItem(item);
		}

		private void btnRemoveLimited_Click(object sender, RoutedEventArgs e)
		{
			if (_items == null)
				return;
			var ind = lstColumns.SelectedIndex;
			var items = lstColumns.SelectedItems
				.Cast<ColumnItem>()
				.ToList();
			for (var i = items.Count - 1; i >= 0; i--)
				_items.Remove(items[i]);

			// Keeps the selection at the same position after removal. It is clamped to the last
			// row, which becomes -1 when the list is empty.
			lstColumns.SelectedIndex = ind <= lstColumns.Items.Count - 1 ? ind : lstColumns.Items.Count - 1;
			OnDataChanged(EventArgs.Empty);
		}

		private void SetLimitedModeButtonsAvailability()
		{
			// Edit works on one column at a time, so it is enabled only for a single editable
			// selection.
			btnEditLimited.IsEnabled = lstColumns.SelectedItems.Count == 1 && ((ColumnItem) lstColumns.SelectedItem).IsEditable;
			btnRemoveLimited.IsEnabled = lstColumns.SelectedItems.Count > 0;
		}

		public DbDataConnectorBase DataConnector
		{
			get => _dataConnector;
			set
			{
				_dataConnector = value;
				// Changing the connector rebuilds every expression with the new dialect. Items the
				// dialect cannot format are marked unknown and locked from editing.
				_dialect = _dataConnector != null ? DataAccessorsFactory.CreateSqlDialect(DataConnector) : null;
				if (!CollectionUtil.IsListNullOrEmpty(_items))
				{
					foreach (var item in _items)
					{
						try
						{
							if (item.IsCustom)
							{
								item.SqlExpression = item.Definition;
							}
							else if (_dialect == null)
							{
								item.SqlExpression = item.DataTypeName;
							}
							else
							{
								item.SqlExpression = AdvancedColumn.GetSqlExpression(_dialect, item.IsCustom, item.Definition, item.DataTypeName, item.PropertyValues, item.IsNotNull, item.IsUnique);
							}

							// Unknown and editable are reset first, so a column that fails under
							// one dialect can become editable again under another.
							item.IsUnknown = false;
							item.IsEditable = _dialect != null;
						}
						catch
						{
							// data type is not recognized, since the client is unknown
							item.SqlExpression = AdvancedColumn.FormatAsUnknownDataType(item.DataTypeName);
							item.IsEditable = false;
							item.IsUnknown = true;
						}
					}
				}

				if (LimitedMode)
				{
					// set availability of certain buttons, including the editing of the properties
					SetLimitedModeButtonsAvailability();
				}
			}
		}

		#endregion

		#region Events

		public event EventHandler DataChanged;

		protected virtual void OnDataChanged(EventArgs e)
		{
			DataChanged?.Invoke(this, e);
		}

		#endregion

		#region Private fields

		private bool _suppressDataChanged;

		private MetaDataset _metaDataset;

		private bool _limitedMode;

		private DbDataConnectorBase _dataConnector;

		private SqlDialectBase _dialect;

		private ObservableCollection<ColumnItem> _items = new ObservableCollection<ColumnItem>();

		#endregion
	}
}
