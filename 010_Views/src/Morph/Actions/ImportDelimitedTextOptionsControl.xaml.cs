/*
 * Edits the options of a delimited-text import action through a WPF form of checkboxes, a numeric
 * box and an enum combo box. ShowProperties copies the action's values into the controls,
 * GetPropertyChanges records each control value that differs from the action as an old/new pair,
 * and Apply writes the control values back onto the action. The public option properties read and
 * write the controls directly, so their values come from the form and not from the action.
 */
namespace Morph.Actions
{
	using Wpf.Common.Utils;
	using System.Windows;

	internal partial class ImportDelimitedTextOptionsControl : ActionItemBase
	{
		public ImportDelimitedTextOptionsControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The cast is redone on every access and throws if Action holds some other action type.
		/// </summary>
		public CSContracts.Actions.ImportDelimitedTextAction CastedAction => (CSContracts.Actions.ImportDelimitedTextAction)Action;

		public override void ShowProperties()
		{
			ShowParsingErrors = CastedAction.ShowParsingErrors;
			IgnoreQuoting = CastedAction.IgnoreQuoting;
			AddColumnsWhenRowsHaveMoreValuesThanHeaders = CastedAction.AddColumnsWhenRowsHaveMoreValuesThanHeaders;
			// The result of Clone() is bound, not the action's own MaxLines object, so
			// GetPropertyChanges compares the edited number against the action's value rather than
			// against the same object.
			MaxLines = CastedAction.MaxLines.Clone();
			NumericValuesTreatmentOption = CastedAction.NumericValuesTreatmentOption;
		}

		public override void Apply()
		{
			CastedAction.ShowParsingErrors = ShowParsingErrors;
			CastedAction.IgnoreQuoting = IgnoreQuoting;
			CastedAction.AddColumnsWhenRowsHaveMoreValuesThanHeaders = AddColumnsWhenRowsHaveMoreValuesThanHeaders;
			CastedAction.MaxLines = MaxLines;
			CastedAction.NumericValuesTreatmentOption = NumericValuesTreatmentOption;
		}

		public override void SetInitialFocus()
		{
			chkShowParsingErrors.Focus();
		}

		public override void GetPropertyChanges(NamedItemCollection propertyChanges)
		{
			if (this.CastedAction == null)
				return;

			if (this.ShowParsingErrors != this.CastedAction.ShowParsingErrors)
				propertyChanges.AddItem(nameof(this.ShowParsingErrors), this.CastedAction.ShowParsingErrors, this.ShowParsingErrors);

			if (this.IgnoreQuoting != this.CastedAction.IgnoreQuoting)
				propertyChanges.AddItem(nameof(this.IgnoreQuoting), this.CastedAction.IgnoreQuoting, this.IgnoreQuoting);

			if (this.AddColumnsWhenRowsHaveMoreValuesThanHeaders != this.CastedAction.AddColumnsWhenRowsHaveMoreValuesThanHeaders)
				propertyChanges.AddItem(nameof(this.AddColumnsWhenRowsHaveMoreValuesThanHeaders), this.CastedAction.AddColumnsWhenRowsHaveMoreValuesThanHeaders, this.AddColumnsWhenRowsHaveMoreValuesThanHeaders);

			// Equals is used rather than != so that an equal number held in a different object is
			// not reported as a change.
			if (this.MaxLines.Equals(this.CastedAction.MaxLines) == false)
				propertyChanges.AddItem(nameof(this.MaxLines), this.CastedAction.MaxLines, this.MaxLines);

			if (this.NumericValuesTreatmentOption != this.CastedAction.NumericValuesTreatmentOption)
				propertyChanges.AddItem(nameof(this.NumericValuesTreatmentOption), this.CastedAction.NumericValuesTreatmentOption, this.NumericValuesTreatmentOption);
		}

		/// <summary>
		/// The fixed dialog size is 500 wide by 245 high in WPF device-independent units.
		/// </summary>
		public override Size DialogSize => new Size(500, 245);

		public bool ShowParsingErrors
		{
			// IsChecked.Value throws if the checkbox is ever left in its indeterminate null state,
			// since the setter only assigns plain bools.
			get => chkShowParsingErrors.IsChecked.Value;
			set => chkShowParsingErrors.IsChecked = value;
		}

		public bool IgnoreQuoting
		{
			get => chkIgnoreQuoting.IsChecked.Value;
			set => chkIgnoreQuoting.IsChecked = value;
		}

		public bool AddColumnsWhenRowsHaveMoreValuesThanHeaders
		{
			get => chkAddColumnsWhenRowsHaveMoreValuesThanHeaders.IsChecked.Value;
			set => chkAddColumnsWhenRowsHaveMoreValuesThanHeaders.IsChecked = value;
		}

		public CSContracts.TypifiedNumber MaxLines
		{
			get => numMaxLines.TypifiedNumber;
			// The number is bound together with the action's first input, or with null when no
			// action is set.
			set => numMaxLines.BindTo(value, Action?.FirstInput);
		}

		public CSContracts.NumericValuesTreatmentOption NumericValuesTreatmentOption
		{
			get => cboNumericValuesTreatmentOption.SelectedEnumValue<CSContracts.NumericValuesTreatmentOption>();
			set => cboNumericValuesTreatmentOption.Initialize<CSContracts.NumericValuesTreatmentOption>(value, null);
		}

		public bool EnableAddColumnsWhenRowsHaveMoreValuesThanHeaders
		{
			get => chkAddColumnsWhenRowsHaveMoreValuesThanHeaders.IsEnabled;
			set => WpfUtil.EnableControls(value, chkAddColumnsWhenRowsHaveMoreValuesThanHeaders);
		}
	}
}
