/*
 * Edits a data type conversion: the user picks columns and a conversion, and only the settings
 * that belong to that conversion are shown, compared, validated and applied.
 * ShowPropertiesOverride loads the column list from the first input's field names when that input
 * is calculated, and otherwise in local mode without them. cboConversion drives
 * SetAvailabilityOfControls, which switches the visible field group and refreshes the preview.
 * GetPropertyChangesOverride and Apply branch on the same conversion, so the stored settings of
 * other conversions are left untouched. A detect button asks the engine for a format based on the
 * selected columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.FileFormats;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class ConvertDataTypesTransformationControl : ActionEditorBase
    {
        public ConvertDataTypesTransformationControl()
        {
            InitializeComponent();
            // Fills the number format items before anything sets NumberFormat, whose setter
            // selects by index.
            cboNumberFormat.SetItemsFromList("Number");
            ctlValue.SelectParameterLabel();
        }

        public ConvertDataTypesTransformation CastedTransformation => (ConvertDataTypesTransformation)GetAction();

        public override void ShowPropertiesOverride()
        {
            if (!GetAction().IsFirstInputCalculated)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlColumns.SetLocalMode(true);
                // Without a calculated input, no field names are offered, and format detection,
                // which reads the input dataset, is disabled.
                ctlColumns.Load(null, CastedTransformation.ColumnNames, true);
                btnDetectFormat.IsEnabled = false;
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlColumns.SetLocalMode(false);
                ctlColumns.Load(GetAction().FirstInput.Dataset.FieldNames, CastedTransformation.ColumnNames, true);
                btnDetectFormat.IsEnabled = true;
            }

            // Detached so that filling the combo does not run SetAvailabilityOfControls before the
            // other fields hold their stored values; the call at the end of this method does it
            // once.
            cboConversion.SelectionChanged -= cboConversion_SelectionChanged;
            cboConversion.Initialize(CastedTransformation.Conversion);
            cboConversion.SelectionChanged += cboConversion_SelectionChanged;
            Format = CastedTransformation.Format;
            NumberFormat = CastedTransformation.NumberFormat;
            cboDecimalSeparator.Initialize(CastedTransformation.DecimalSeparator);
            // The control receives Clone() of the stored value rather than the stored instance
            // itself.
            Value = CastedTransformation.Value.Clone();
            // The failure option is loaded only for conversions that use it; for
            // SubjectApproaching the selector keeps whatever it held.
            if (Conversion != DataTypeConversion.SubjectApproaching)
            {
                FailureOption = CastedTransformation.FailureOption;
            }

            SetAvailabilityOfControls();
        }

        public override void SetInitialFocus()
        {
            ctlColumns.FocusInput();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {

            // Columns are compared with CollectionUtil.AreSetsEqual, and the new value is a fresh
            // StringCollection built from the list's items.
            if (! CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.GetItems())) propertyChanges.AddPropertyChange(nameof(CastedTransformation.ColumnNames), CastedTransformation.ColumnNames, new StringCollection(ctlColumns.GetItems()));
            if (Conversion != CastedTransformation.Conversion) { propertyChanges.AddPropertyChange(nameof(CastedTransformation.Conversion), CastedTransformation.Conversion, Conversion); }
            // Only the setting of the chosen conversion is compared; for example, with ToNumber
            // selected, a Format text left over from an earlier ToDatetime choice adds no change.
            if (Conversion == DataTypeConversion.ToDatetime)
            {
                if (Format != CastedTransformation.Format) { propertyChanges.AddPropertyChange(nameof(CastedTransformation.Format), CastedTransformation.Format, Format); }
            }
            else if (Conversion == DataTypeConversion.ToNumber)
            {
                if (NumberFormat != CastedTransformation.NumberFormat) { propertyChanges.AddPropertyChange(nameof(CastedTransformation.NumberFormat), CastedTransformation.NumberFormat, NumberFormat); }
            }
            else if (Conversion == DataTypeConversion.ToCurrency)
            {
                if (DecimalSeparator != CastedTransformation.DecimalSeparator) { propertyChanges.AddPropertyChange(nameof(CastedTransformation.DecimalSeparator), CastedTransformation.DecimalSeparator, DecimalSeparator); }
            }
            else if (Conversion == DataTypeConversion.SubjectApproaching)
            {
                if (! Value.Equals(CastedTransformation.Value)) { propertyChanges.AddPropertyChange(nameof(CastedTransformation.Value), CastedTransformation.Value, Value); }
            }
            // FailureOption applies to every conversion except SubjectApproaching.
            if (Conversion != DataTypeConversion.SubjectApproaching)
            {
                if (FailureOption != CastedTransformation.FailureOption) { propertyChanges.AddPropertyChange(nameof(CastedTransformation.FailureOption), CastedTransformation.FailureOption, FailureOption); }
            }
        }

        public override void Apply()
        {
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.GetItems());
            CastedTransformation.Conversion = Conversion;
            // Mirrors the comparison branches, so the settings of conversions not chosen keep
            // their stored values in the action.
            if (Conversion == DataTypeConversion.ToDatetime)
            {
                CastedTransformation.Format = Format;
            }
            else if (Conversion == DataTypeConversion.ToNumber)
            {
                CastedTransformation.NumberFormat = NumberFormat;
            }
            else if (Conversion == DataTypeConversion.ToCurrency)
            {
                CastedTransformation.DecimalSeparator = DecimalSeparator;
            }
            else if (Conversion == DataTypeConversion.SubjectApproaching)
            {
                CastedTransformation.Value = Value;
            }
            if (Conversion != DataTypeConversion.SubjectApproaching)
            {
                CastedTransformation.FailureOption = FailureOption;
            }
        }

        public override bool Validate()
        {
            if (! ctlColumns.Validate()) { return false; }
            // Columns are always validated; the value is validated only for SubjectApproaching,
            // the one conversion that shows and uses it.
            if (Conversion == DataTypeConversion.SubjectApproaching)
            {
                if (! ctlValue.Validate(nameof(CastedTransformation.Value), null)) { return false; }
            }
            return true;
        }

        private void SetAvailabilityOfControls()
        {
            // Each conversion shows only its own inputs; for example, ToCurrency shows the decimal
            // separator pair and the failure option, and hides format, number format and value.
            WpfUtil.SetVisibility(Conversion == DataTypeConversion.ToDatetime, tbFormat, txtFormat, btnDetectFormat, pnlFormatExample);
            WpfUtil.SetVisibility(Conversion == DataTypeConversion.ToNumber, tbNumberFormat, cboNumberFormat);
            WpfUtil.SetVisibility(Conversion == DataTypeConversion.ToCurrency, tbDecimalSeparator, cboDecimalSeparator);
            WpfUtil.SetVisibility(Conversion == DataTypeConversion.SubjectApproaching, tbValue, ctlValue);
            WpfUtil.SetVisibility(Conversion != DataTypeConversion.SubjectApproaching, tbFailureOption, rsFailureOption);
            GetContext().UpdatePreview();
        }

        private void cboConversion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnDetectFormat_Click(object sender, RoutedEventArgs e)
        {
            // This check matches the button being disabled when the input is not calculated.
            if (CastedTransformation.IsFirstInputCalculated)
            {
                // Item1 tells whether detection succeeded; Item2 holds the detected format on
                // success or the error message on failure.
                Tuple<bool, string> result = ConvertDataTypes.detectFormats(GetAction().FirstInput.Dataset, ctlColumns.GetItems(), Conversion);
                if (result.Item1)
                {
                    txtFormat.Text = result.Item2;
                }
                else
                {
                    txtFormat.Text = string.Empty;
                    MessageService.ShowError(result.Item2, null);
                }
            }
        }

        private void lnkMore_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page that ActionImages maps to this action.
            AppServices.OpenHelpUrl(ActionImages.GetHelpUrl(GetAction()));
        }

        /// <summary>
        /// No setter: the combo is set through Initialize in ShowPropertiesOverride.
        /// </summary>
        private DataTypeConversion Conversion { get => cboConversion.SelectedEnumValue<DataTypeConversion>(); }
        private string Format { get => txtFormat.Text; set => txtFormat.Text = value; }
        /// <summary>
        /// The combo index is cast to ColumnFormat, so the order of the filled items must follow
        /// the enum's numeric values; for example, index 2 reads as (ColumnFormat)2.
        /// </summary>
        private ColumnFormat NumberFormat { get => (ColumnFormat)cboNumberFormat.SelectedIndex; set => cboNumberFormat.SelectedIndex = (int)value; }
        private DecimalSeparator DecimalSeparator { get => cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>(); }
        private TypifiedText Value { get => ctlValue.TypifiedText; set => ctlValue.TypifiedText = value; }
        /// <summary>
        /// The failure option selector uses the same index-to-enum cast, so its item order must
        /// follow DataTypeConversionFailureOption's values.
        /// </summary>
        private DataTypeConversionFailureOption FailureOption { get => (DataTypeConversionFailureOption)rsFailureOption.SelectedIndex; set => rsFailureOption.SelectedIndex = (int)value; }
    }
}
