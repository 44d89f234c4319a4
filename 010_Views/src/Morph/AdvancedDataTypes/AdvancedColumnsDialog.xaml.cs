/*
 * A modal dialog that edits the type settings of a list of columns one at a time, with Next and
 * Previous buttons to step through the list. ShowAdvancedColumnsDialog sets Column, Columns and
 * Dialect before the window is shown, and on load the current column's values are copied into the
 * controls. Apply validates the controls, writes them back into the current column and rebuilds
 * its SQL expression through the dialect. Apply runs before every move and on OK, so a column that
 * fails validation keeps the dialog on that column.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Editors;
using Morph.CSContracts;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using Morph.CSContracts.WpfContracts;

namespace Morph.AdvancedDataTypes
{
	/// <summary>
	/// Interaction logic for AdvancedColumnsDialog.xaml
	/// </summary>
	internal partial class AdvancedColumnsDialog : DialogWindowBase
	{
		public AdvancedColumnsDialog()
		{
			InitializeComponent();
		}

		public List<ColumnViewModel> Columns { get; set; }

		public ColumnViewModel Column { get; set; }

		public SqlDialectBase Dialect { get; set; }

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			SizeToContent = SizeToContent.Manual;
		}

		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Column is looked up by IndexOf, so it should be one of the entries in Columns;
				// otherwise the index is -1.
				_columnIndex = Columns.IndexOf(Column);
				ShowProperties();
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		private void ShowProperties()
		{
			// Loading sets DataTypeName, which would fire this handler and replace the loaded
			// property values with fresh defaults, so it stays detached until the load is done.
			cboDataType.SelectionChanged -= cboDataType_SelectionChanged;

			FillDataTypes();

			tbColumnName.Text = Column.ColumnName;
			IsCustom = Column.IsCustom;
			if (Column.IsCustom)
			{
				Definition = Column.Definition;
				_originalPropertyValues = null;
				_propertyValues = null;
				IsNotNull = false;
				IsUnique = false;
				// A custom column has no type selected, so ShowDataTypeProperties clears the
				// property editor.
				DataTypeName = null;
				ShowDataTypeProperties();
			}
			else
			{
				// The editor works on a clone, so the column's own collection stays untouched
				// unless Apply stores this clone.
				_originalPropertyValues = Column.PropertyValues.Clone();
				_propertyValues = _originalPropertyValues;
				IsNotNull = Column.IsNotNull;
				IsUnique = Column.IsUnique;
				DataTypeName = Column.DataTypeName;
				ShowDataTypeProperties();
			}

			SetAvailabilityOfControls();
			cboDataType.SelectionChanged += cboDataType_SelectionChanged;
		}

		private bool Validate()
		{
			if (IsCustom)
			{
				if (!txtDefinition.ValidateNotEmpty(Localize("Definition")))
					return false;
			}
			else
			{
				if (!cboDataType.ValidateRequired(Localize("Data type")))
					return false;
				if (!ctlProperties.ValidateAll())
					return false;
			}

			return true;
		}

		private bool Apply()
		{
			if (!Validate())
				return false;

			Column.IsCustom = IsCustom;
			if (IsCustom)
				Column.Definition = Definition;
			else
			{
				Column.DataTypeName = DataTypeName;
				Column.IsNotNull = IsNotNull;
				Column.IsUnique = IsUnique;
				// Pending edits in the property editor are committed before its collection is
				// stored on the column.
				ctlProperties.CommitAll();
				Column.PropertyValues = _propertyValues;
			}

			// The expression is rebuilt on both branches; for a custom column the dialect gets
			// IsCustom true along with the old type fields still on the column.
			Column.SqlExpression = AdvancedColumn.GetSqlExpression(
				Dialect,
				Column.IsCustom,
				Column.Definition,
				Column.DataTypeName,
				Column.PropertyValues,
				Column.IsNotNull,
				Column.IsUnique);
			return true;
		}

		private void FillDataTypes()
		{
			var dataTypes = Dialect.GetDataTypes();
			cboDataType.Items.Clear();
			foreach (var def in dataTypes)
				cboDataType.Items.Add(def);
		}

		private void InitializePropertyValues()
		{
			// Picking the column's saved type again brings back the loaded clone rather than
			// defaults. For example, a column saved as type A: choosing B builds new values for B,
			// and choosing A again restores the A values, including edits made to them earlier.
			if (Column.DataTypeName == DataTypeName && _originalPropertyValues != null)
				_propertyValues = _originalPropertyValues;
			else
			{
				// we need to create a new property value collection corresponding to the newly chosen data type
				_propertyValues = DataTypePropertyValueCollection.FromDataType(DataType);
			}
		}

		private void ShowDataTypeProperties()
		{
			if (DataType != null)
				ctlProperties.LoadProperties(DataType.Props, _propertyValues);
			else
				ctlProperties.Clear();
		}

		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(IsCustom, tbDefinition, txtDefinition, tbDefinitionDescription);
			WpfUtil.SetVisibility(!IsCustom, tbDataType, cboDataType, chkIsNotNull, chkIsUnique, ctlProperties);
			WpfUtil.EnableControls(CanMoveNext, btnNext);
			WpfUtil.EnableControls(CanMovePrevious, btnPrevious);
		}

		/// <summary>
		/// With 3 columns and an index of 2, Next is disabled; with an index of 0, Previous is
		/// disabled.
		/// </summary>
		private bool CanMoveNext => _columnIndex < Columns.Count - 1;

		private bool CanMovePrevious => _columnIndex > 0;

		private void MoveNext()
		{
			// If Apply fails validation, the index stays the same and the current column remains
			// shown.
			if (CanMoveNext && Apply())
			{
				_columnIndex++;
				Column = Columns[_columnIndex];
				ShowProperties();
			}
		}

		private void MovePrevious()
		{
			if (CanMovePrevious && Apply())
			{
				_columnIndex--;
				Column = Columns[_columnIndex];
				ShowProperties();
			}
		}

		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			MoveNext();
		}

		private void btnPrevious_Click(object sender, RoutedEventArgs e)
		{
			MovePrevious();
		}

		private void rsIsCustom_SelectionChanged(object sender, StringEventArgs e)
		{
			SetAvailabilityOfControls();
		}

		private void cboDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				InitializePropertyValues();
				ShowDataTypeProperties();
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (Apply())
					DialogResult = true;
			}
			catch (Exception ex)
			{
				Global.HandleException(ex);
			}
		}

		#region Public methods

		public static bool ShowAdvancedColumnsDialog(ColumnViewModel column, List<ColumnViewModel> columns, SqlDialectBase dialect, Window owner = null)
		{
			var dialog = new AdvancedColumnsDialog
			{
				Column = column,
				Columns = columns,
				Dialect = dialect,
				Owner = owner
			};
			// True only when OK applied the changes; closing the dialog any other way gives false.
			return dialog.ShowDialog().Value;
		}

		#endregion

		#region Private properties

		private bool IsCustom
		{
			// Index 1 of the selector means a free-text definition; index 0 means a data type
			// chosen from the dialect.
			get => rsIsCustom.SelectedIndex == 1;
			set => rsIsCustom.SelectedIndex = value ? 1 : 0;
		}

		private bool IsNotNull
		{
			get => chkIsNotNull.IsChecked.Value;
			set => chkIsNotNull.IsChecked = value;
		}

		private bool IsUnique
		{
			get => chkIsUnique.IsChecked.Value;
			set => chkIsUnique.IsChecked = value;
		}

		private string DataTypeName
		{
			get => cboDataType.SelectedValue as string;
			set => cboDataType.SelectedValue = value;
		}

		private DataType DataType => cboDataType.SelectedItem as DataType;

		private string Definition
		{
			// The definition is trimmed, so surrounding whitespace is never stored on the column.
			get => txtDefinition.Text.Trim();
			set => txtDefinition.Text = value;
		}

		#endregion

		#region Private fields

		private DataTypePropertyValueCollection _originalPropertyValues;

		private DataTypePropertyValueCollection _propertyValues;

		private int _columnIndex;

		#endregion
	}
}
