/*
 * Edits a fixed-width split action in WPF: ShowPropertiesOverride copies the action's settings
 * into the controls, GetPropertyChangesOverride lists the differences, Apply writes the edited
 * values back, and Validate checks them. After loading, editing events call ShowPreview, which
 * builds a FixedWidthTextSplitDriver from the current UI values and the action's first input
 * dataset and passes its preview to the extender control in the side bar. The extender is created
 * once and receives the same column collection as the column list, so removing a column also
 * shifts the extender's selected column index.
 */
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Text;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.Actions;
using Morph.Util;
using Views;

namespace Morph.Controls.Transformations
{
	/// <summary>Represents a controls capable of showing the properties of a split Fixed Width transformation.</summary>
	internal partial class SplitFixedWidthTextActionControl: ActionEditorBase
	{
		/// <summary>
		/// Created once in the constructor and reused on every expand; the Columns setter gives it
		/// the collection being edited.
		/// </summary>
		private ImportFixedWidthTextExtenderControl _ctlExtender;

		/// <summary>Creates an instance of the control.</summary>
		public SplitFixedWidthTextActionControl()
		{
			InitializeComponent();
			_ctlExtender = new ImportFixedWidthTextExtenderControl();
		}

		#region Abstract method and properties implementation

		/// <summary>Gets the transformation cast to its type.</summary>
		public SplitFixedWidthTextAction CastedTransformation => (SplitFixedWidthTextAction)Action;

		/// <summary>Shows the transformation properties.</summary>
		public override void ShowPropertiesOverride()
		{
			// The label shows when the first input is not calculated, the same condition under
			// which ShowPreview refuses to build a preview.
			WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);
			// The handler is detached so that a selection change raised by Initialize does not run
			// ShowPreview while the remaining values still hold their old state.
			cboColumnName.SelectionChanged -= cboColumnName_SelectionChanged;
			cboColumnName.Initialize(GetKnownColumns(CastedTransformation.ColumnName), CastedTransformation.ColumnName);
			cboColumnName.SelectionChanged += cboColumnName_SelectionChanged;

			cboDecimalSeparator.SelectionChanged -= cboDecimalSeparator_SelectionChanged;
			cboDecimalSeparator.Initialize(CastedTransformation.DecimalSeparator);
			cboDecimalSeparator.SelectionChanged += cboDecimalSeparator_SelectionChanged;

			KeepOriginalColumn = CastedTransformation.KeepOriginalColumn;

			// A clone is edited so the action's own columns stay unchanged until Apply, and
			// GetPropertyChangesOverride can compare the two; the handlers are attached to each
			// new clone.
			Columns = CastedTransformation.Columns.Clone();
			Columns.CollectionChanged += columns_CollectionChanged;
			Columns.PropertyChanged += columns_PropertyChanged;

			PutRemainingSymbolsIntoColumn = CastedTransformation.PutRemainingSymbolsIntoColumn;
			RemainingSymbolsColumnName = CastedTransformation.RemainingSymbolsColumnName;

			SetAvailabilityOfControls();
		}

		/// <summary>Adds changes to an instance of the PropertyChangeList class.</summary>
		/// <param name="propertyChanges">A set of property changes whichthe method is supposed to make additions to.</param>
		public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
		{
			// Each differing property is recorded with the action's value first and the edited
			// value second.
			if (ColumnName != CastedTransformation.ColumnName) propertyChanges.Add(nameof(SplitFixedWidthTextAction.ColumnName), CastedTransformation.ColumnName, ColumnName);
			if (DecimalSeparator != CastedTransformation.DecimalSeparator) propertyChanges.Add(nameof(SplitFixedWidthTextAction.DecimalSeparator), CastedTransformation.DecimalSeparator, DecimalSeparator);
			if (KeepOriginalColumn != CastedTransformation.KeepOriginalColumn) propertyChanges.Add(nameof(SplitFixedWidthTextAction.KeepOriginalColumn), CastedTransformation.KeepOriginalColumn, KeepOriginalColumn);
			// The comparison is ordered, so the same columns in a different order count as a
			// change.
			if (Columns.SequenceEqual(CastedTransformation.Columns, new FixedWidthColumnComparer()) == false) propertyChanges.Add(nameof(SplitFixedWidthTextAction.Columns), CastedTransformation.Columns, Columns);
			if (PutRemainingSymbolsIntoColumn != CastedTransformation.PutRemainingSymbolsIntoColumn) propertyChanges.Add(nameof(SplitFixedWidthTextAction.PutRemainingSymbolsIntoColumn), CastedTransformation.PutRemainingSymbolsIntoColumn, PutRemainingSymbolsIntoColumn);
			if (RemainingSymbolsColumnName != CastedTransformation.RemainingSymbolsColumnName) propertyChanges.Add(nameof(SplitFixedWidthTextAction.RemainingSymbolsColumnName), CastedTransformation.RemainingSymbolsColumnName, RemainingSymbolsColumnName);
		}

		/// <summary>Changes format depending on the changes in the UI.</summary>
		public override void Apply()
		{
			CastedTransformation.ColumnName = ColumnName;
			CastedTransformation.DecimalSeparator = DecimalSeparator;
			CastedTransformation.KeepOriginalColumn = KeepOriginalColumn;
			// The edited collection itself is assigned, not a further copy.
			CastedTransformation.Columns = Columns;
			CastedTransformation.PutRemainingSymbolsIntoColumn = PutRemainingSymbolsIntoColumn;
			CastedTransformation.RemainingSymbolsColumnName = RemainingSymbolsColumnName;
		}

		/// <summary>Validates the contents of this UI.</summary>
		public override bool Validate()
		{
			// Checks run in order and stop at the first failure: source column, then column
			// definitions, then the remaining-symbols column name.
			if (cboColumnName.ValidateSelection("Name of the source column", null) == false) return false;
			// An empty column list is allowed only when the leftover symbols go into their own
			// column; with no columns and the box unchecked, the add button gets focus and an
			// error is shown.
			if (PutRemainingSymbolsIntoColumn == false && CollectionUtil.IsListNullOrEmpty(Columns))
			{
				ctlColumns.FocusAddButton();
				MessageService.ShowError("At least one column has to be defined to check against", null);
				return false;
			}
			if (PutRemainingSymbolsIntoColumn == true && DesktopValidationUtil.ValidateRequiredTextBox(txtRemainingSymbolsColumnName, "Name of the column for the symbols remaining on the line after the last column", false, null) == false) return false;
			return true;
		}
		#endregion

		#region Abstract extender method and properties implementation

		/// <summary>Specifies whether this control has an extender.</summary>
		public override bool HasExtender => true;

		/// <summary>Shows the extender.</summary>
		/// <param name="isExpanded">Specifies whether the UI should be expanded or collapsed.</param>
		public override void ShowExtender(bool isExpanded)
		{
			// Expanding places the extender in the side bar and refreshes it; collapsing only
			// clears its content.
			if (isExpanded == true)
			{
				Container.GetSideBar().SetCurrentContent(_ctlExtender);
				ShowPreview();
			}
			else
			{
				_ctlExtender.Clear();
			}
		}

		/// <summary>Gets the text of the label which is supposed to show/expand the UI.</summary>
		public override string ShowExtenderText => "Show preview";

		/// <summary>Gets the text of the label which is supposed to hide/collapse the UI.</summary>
		public override string HideExtenderText => "Hide preview";

		/// <summary>Gets an integer defining the widht of the button.</summary>
		public override int ExtenderButtonWidth => 110;
		#endregion

		#region Event handlers

		/// <summary>
		/// Listeners are notified both before and after the preview is rebuilt, and the column list
		/// refreshes its empty state first.
		/// </summary>
		private void columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ctlColumns.UpdateEmptyState();
			RaisePropertyChanged(EventArgs.Empty);
			ShowPreview();
			RaisePropertyChanged(EventArgs.Empty);
		}

		private void columns_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A change named "EditAction" skips the preview rebuild but still notifies listeners.
			if (e.PropertyName != "EditAction") ShowPreview();
			RaisePropertyChanged(EventArgs.Empty);
		}
		#endregion

		#region Property wrappers for UI elements

		/// <summary>Gets the selected value from the Column name combo box.</summary>
		public string ColumnName => cboColumnName.SelectedValue;

		/// <summary>Gets the selected value from the Decimal separator combo box.</summary>
		public DecimalSeparator DecimalSeparator => cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>();

		private bool KeepOriginalColumn
		{
			// Reading Value on a null IsChecked throws, so this relies on the check box never
			// being in the indeterminate state.
			get => chkKeepOriginalColumn.IsChecked.Value;
			set => chkKeepOriginalColumn.IsChecked = value;
		}

		private FixedWidthColumnCollection Columns
		{
			get => ctlColumns.GetColumns();
			// The same collection instance is handed to both the column list and the extender,
			// keeping them in step.
			set { ctlColumns.SetColumns(value); _ctlExtender.Columns = value; }
		}

		private bool PutRemainingSymbolsIntoColumn
		{
			get => chkPutRemainingSymbolsIntoColumn.IsChecked.Value;
			set => chkPutRemainingSymbolsIntoColumn.IsChecked = value;
		}

		private string RemainingSymbolsColumnName
		{
			get => txtRemainingSymbolsColumnName.Text;
			set => txtRemainingSymbolsColumnName.Text = value;
		}
		#endregion

		#region Event handlers

		private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ShowPreview();
		}

		private void cboDecimalSeparator_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ShowPreview();
		}

		private void ctlColumns_ColumnRemoving(object sender, ObjectEventArgs<FixedWidthColumn> e)
		{
			// With no content in the side bar there is no preview selection to keep aligned.
			if (Container.GetSideBar().GetCurrentContent() == null)
			{
				return;
			}

			// Keeps the extender pointing at the same column: with column 3 selected, removing
			// column 1 selects 2, removing 3 clears the selection to -1, and removing 5 leaves 3.
			int indexOfDeletedColumn = Columns.IndexOf(e.Object);
			if (indexOfDeletedColumn == _ctlExtender.SelectedColumn)
			{
				_ctlExtender.SelectedColumn = -1;
			}
			else if (indexOfDeletedColumn < _ctlExtender.SelectedColumn)
			{
				_ctlExtender.SelectedColumn = _ctlExtender.SelectedColumn - 1;
			}
		}

		private void ctlColumns_HandleNameChangeRequest(object sender, EventArgs e)
		{
			ShowPreview();
		}

		private void chkPutRemainingSymbolsIntoColumn_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			// Unchecking clears the name, so a hidden name is not kept and does not show up as a
			// property change.
			if (PutRemainingSymbolsIntoColumn == false) RemainingSymbolsColumnName = string.Empty;
			SetAvailabilityOfControls();
			ShowPreview();
		}

		private void txtRemainingSymbolsColumnName_LostFocus(object sender, RoutedEventArgs e)
		{
			ShowPreview();
		}

		private void txtRemainingSymbolsColumnName_KeyDown(object sender, KeyEventArgs e)
		{
			// Return refreshes the preview without leaving the text box, which otherwise happens
			// on LostFocus.
			if (e.Key == Key.Return) ShowPreview();
		}
		#endregion

		#region Private Methods

		private void SetAvailabilityOfControls()
		{
			// The name box and its label are visible only while the check box is checked.
			WpfUtil.SetVisibility(PutRemainingSymbolsIntoColumn, txtRemainingSymbolsColumnName, tbRemainingSymbolsColumnName);
			RaisePropertyChanged(EventArgs.Empty);
		}

		private void ShowPreview()
		{
			try
			{
				// Each precondition that fails shows a message in the extender instead of a
				// preview.
				if (string.IsNullOrEmpty(ColumnName))
				{
					_ctlExtender.ShowError("Please select the column to split.");
					return;
				}

				if (Action.IsFirstInputCalculated == false)
				{
					_ctlExtender.ShowError("The transformation is not pre-validated.");
					return;
				}

				// Most options come from the UI, but the thousand separator and numeric value
				// treatment come from the action itself; CancellationToken.None means the preview
				// load cannot be cancelled.
				FixedWidthTextSplitDriver driver = new FixedWidthTextSplitDriver(new FixedWidthTextSplitDriverOptions(ColumnName, ContractsUtil.GetInputColumnFormat(CastedTransformation, ColumnName), DecimalSeparator, CastedTransformation.ThousandSeparator, CastedTransformation.NumericValuesTreatmentOption, KeepOriginalColumn, Columns, PutRemainingSymbolsIntoColumn, RemainingSymbolsColumnName), CastedTransformation.FirstInput.Dataset, CancellationToken.None);
				_ctlExtender.ShowPreview(driver.LoadPreview(), driver.LoadPreviewDataset());
			}
			catch (Exception ex)
			{
				// Any exception from building or loading the preview is shown as a message rather
				// than escaping into the UI event handler.
				_ctlExtender.ShowError("Please review the transformation parameters. Error message was: " + ex.Message);
			}
		}
		#endregion
	}
}
