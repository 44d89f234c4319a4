/*
 * Edits a regular-expression action's settings in a WPF form. ShowPropertiesOverride loads the
 * action's values into the controls. Validate checks the form. GetPropertyChangesOverride records
 * each setting that differs from the action as an old/new pair, and Apply writes the settings
 * back. Private properties map each setting onto its control. The capture mode is shown, recorded
 * and applied only in AllMatches mode, and event handlers keep the no-match radio buttons and the
 * default value box consistent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls.Transformations
{
	/// <summary>
	/// Interaction logic for RegExpTransformationControl.xaml
	/// </summary>
	internal partial class RegExpActionControl : ActionEditorBase
	{
		// --------------------------------------------------------------------------------------------------------------
		// Constructor
		// --------------------------------------------------------------------------------------------------------------

		public RegExpActionControl()
		{
			InitializeComponent();
			// The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
			this.rsMode.LoadEnumItems<RegExpMode>();
			// Prepares the expression editor's label before any values are loaded into it.
			this.ctlRegExp.SelectParameterLabel();
		}

		// --------------------------------------------------------------------------------------------------------------
		// Public
		// --------------------------------------------------------------------------------------------------------------

		public RegExpAction CastedTransformation => (RegExpAction)this.Action;

		/// <summary>
		/// Fills every control from the action, then updates which controls are visible for the
		/// loaded mode.
		/// </summary>
		public override void ShowPropertiesOverride()
		{
			// The label is shown only when the first input has not been calculated.
			WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.lblPrevalidation);

			// The action's current column is passed to GetKnownColumns along with being the
			// selection.
			this.cboColumnName.Initialize(this.GetKnownColumns(this.CastedTransformation.ColumnName), this.CastedTransformation.ColumnName);
			// The editor receives the result of Clone. GetPropertyChangesOverride later compares
			// the editor's value with the action's using Equals.
			this.RegExp = this.CastedTransformation.RegExp.Clone();
			this.IsCaseInsensitive = this.CastedTransformation.IsCaseInsensitive;
			this.NewColumnName = this.CastedTransformation.NewColumnName;
			this.Mode = this.CastedTransformation.Mode;
			this.cboCaptureMode.Initialize(this.CastedTransformation.CaptureMode);
			this.ValueNotFoundOption = this.CastedTransformation.ValueNotFoundOption;
			// Column names for the default value are offered only when the first input is
			// calculated, since they come from that input's dataset.
			if (this.Action.IsFirstInputCalculated) this.ctlDefaultValue.ColumnNames = this.Action.FirstInput.Dataset.FieldNames;
			this.DefaultValue = this.CastedTransformation.DefaultValue.Clone();

			this.SetVisibilityOfControls();
		}

		public override void SetInitialFocus()
		{
			this.cboColumnName.Focus();
		}

		/// <summary>
		/// Each setting is compared with the action's value and added only if it differs, so an
		/// unchanged form adds nothing.
		/// </summary>
		public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
		{
			if (this.ColumnName != this.CastedTransformation.ColumnName)
				propertyChanges.Add("ColumnName", this.CastedTransformation.ColumnName, this.ColumnName);
			if (!this.RegExp.Equals(this.CastedTransformation.RegExp))
				propertyChanges.Add("RegExp", this.CastedTransformation.RegExp, this.RegExp);
			if (this.IsCaseInsensitive != this.CastedTransformation.IsCaseInsensitive)
				propertyChanges.Add("IsCaseInsensitive", this.CastedTransformation.IsCaseInsensitive, this.IsCaseInsensitive);
			if (this.NewColumnName != this.CastedTransformation.NewColumnName)
				propertyChanges.Add("NewColumnName", this.CastedTransformation.NewColumnName, this.NewColumnName);
			if (this.Mode != this.CastedTransformation.Mode)
				propertyChanges.Add("Mode", this.CastedTransformation.Mode, this.Mode);
			// Outside AllMatches mode the capture mode is neither reported nor applied, so the
			// action keeps whatever capture mode it already had.
			if (this.Mode == RegExpMode.AllMatches && this.CaptureMode != this.CastedTransformation.CaptureMode)
				propertyChanges.Add("CaptureMode", this.CastedTransformation.CaptureMode, this.CaptureMode);
			if (this.ValueNotFoundOption != this.CastedTransformation.ValueNotFoundOption)
				propertyChanges.Add("ValueNotFoundOption", this.CastedTransformation.ValueNotFoundOption, this.ValueNotFoundOption);
			if (!this.DefaultValue.Equals(this.CastedTransformation.DefaultValue))
				propertyChanges.Add("DefaultValue", this.CastedTransformation.DefaultValue, this.DefaultValue);
		}

		/// <summary>
		/// Copies every setting into the action without comparing, unlike
		/// GetPropertyChangesOverride.
		/// </summary>
		public override void Apply()
		{
			this.CastedTransformation.ColumnName = this.ColumnName;
			// The editor's current objects are assigned directly, not cloned.
			this.CastedTransformation.RegExp = this.RegExp;
			this.CastedTransformation.IsCaseInsensitive = this.IsCaseInsensitive;
			this.CastedTransformation.NewColumnName = this.NewColumnName;
			this.CastedTransformation.Mode = this.Mode;
			if (this.Mode == RegExpMode.AllMatches)
				this.CastedTransformation.CaptureMode = this.CaptureMode;
			this.CastedTransformation.ValueNotFoundOption = this.ValueNotFoundOption;
			this.CastedTransformation.DefaultValue = this.DefaultValue;
		}

		/// <summary>
		/// Stops at the first failing check, in the order the fields appear.
		/// </summary>
		public override bool Validate()
		{
			if (!this.cboColumnName.ValidateSelection("Column name", null)) return false;
			if (!this.ctlRegExp.Validate("Regular expression", null)) return false;
			if (!ValidationHelper.ValidateColumnName(this.txtNewColumnName, "New column name")) return false;
			// Because ValueNotFoundOption falls back to UseDefault when no radio button is
			// checked, that case also requires a default value.
			if (this.ValueNotFoundOption == NoMatchOption.UseDefault && !this.ctlDefaultValue.ValidateRequired("Default value")) return false;
			return true;
		}

		// --------------------------------------------------------------------------------------------------------------
		// Private
		// --------------------------------------------------------------------------------------------------------------

		private void SetVisibilityOfControls()
		{
			// The capture mode label and combo box are visible only in AllMatches mode.
			WpfUtil.SetVisibility(this.Mode == RegExpMode.AllMatches, this.tbCaptureMode, this.cboCaptureMode);
			// Signals a change through the base class after each visibility update, both on load
			// and on every mode selection.
			this.RaisePropertyChanged(EventArgs.Empty);
		}

		private string ColumnName => this.cboColumnName.SelectedValue;

		private TypifiedText RegExp
		{
			get => this.ctlRegExp.TypifiedText;
			set => this.ctlRegExp.TypifiedText = value;
		}

		private bool IsCaseInsensitive
		{
			// Reads Value of the nullable IsChecked, so the check box is expected to hold true or
			// false rather than null.
			get => this.chkIsCaseInsensitive.IsChecked.Value;
			set => this.chkIsCaseInsensitive.IsChecked = value;
		}

		private string NewColumnName
		{
			get => this.txtNewColumnName.Text;
			set => this.txtNewColumnName.Text = value;
		}

		private RegExpMode Mode
		{
			// The getter casts the index to the enum, and the setter stores the enum's integer
			// value as the index.
			get => (RegExpMode)this.rsMode.SelectedIndex;
			set => this.rsMode.SelectedIndex = (int)value;
		}

		/// <summary>
		/// Read only, because ShowPropertiesOverride sets the combo box through Initialize instead.
		/// </summary>
		private RegExpCaptureMode CaptureMode => this.cboCaptureMode.SelectedEnumValue<RegExpCaptureMode>();

		private NoMatchOption ValueNotFoundOption
		{
			get
			{
				// Checking the other options first lets UseDefault serve as the fallback,
				// including when no radio button is checked.
				if (this.rbValueNotFoundKeepOriginal.IsChecked.Value) return NoMatchOption.KeepOriginal;
				if (this.rbValueNotFoundMakeEmpty.IsChecked.Value) return NoMatchOption.MakeEmpty;
				return NoMatchOption.UseDefault;
			}
			set
			{
				// For any of the three options exactly one button is set to true and the other two
				// to false. For example, MakeEmpty gives false, true, false.
				this.rbValueNotFoundKeepOriginal.IsChecked = value == NoMatchOption.KeepOriginal;
				this.rbValueNotFoundMakeEmpty.IsChecked = value == NoMatchOption.MakeEmpty;
				this.rbValueNotFoundUseDefault.IsChecked = value == NoMatchOption.UseDefault;
			}
		}

		private TypifiedExpression DefaultValue
		{
			get => this.ctlDefaultValue.TypifiedExpression;
			set => this.ctlDefaultValue.TypifiedExpression = value;
		}

		// --------------------------------------------------------------------------------------------------------------
		// Event Handlers
		// --------------------------------------------------------------------------------------------------------------

		private void rbValueNotFoundOption_Checked(object sender, RoutedEventArgs e)
		{
			// Clear the DefaultValue if the user chooses keep original value or make empty
			if (HelperUtil.IsOneOf((RadioButton)sender, this.rbValueNotFoundKeepOriginal, this.rbValueNotFoundMakeEmpty))
				this.ctlDefaultValue.Value = string.Empty;
		}

		/// <summary>
		/// Typing a default value selects UseDefault. Clearing the value from the checked
		/// handler leaves it empty, so the two handlers do not re-trigger each other.
		/// </summary>
		private void ctlDefaultValue_ValueOrTypeChanged(object sender, EventArgs e)
		{
			// Select UseDefault if there is a default value
			if (!this.isRefreshing && !string.IsNullOrEmpty(this.ctlDefaultValue.Value)) this.ValueNotFoundOption = NoMatchOption.UseDefault;
		}

		/// <summary>
		/// A mode change only re-runs the visibility update, and the values in the hidden capture
		/// controls are left as they are.
		/// </summary>
		private void rsMode_SelectionChanged(object sender, ConnectorErrorEventArgs e)
		{
			this.SetVisibilityOfControls();
		}
	}
}
