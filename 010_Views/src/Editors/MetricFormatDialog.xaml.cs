/*
 * Edits a MetricFormatDefinition in a modal dialog. EditFormat stores the definition and owner
 * before calling ShowDialog. The Loaded handler copies each property into its control, and Ok
 * writes every control back into the stored definition and closes with a true result. Two check
 * boxes switch groups of controls: default formatting disables the separator, decimal-places and
 * negative-format boxes, and default scaling disables the three prefix boxes. Only Ok_Clicked
 * reaches ApplyDialog, so closing any other way writes nothing back to the definition.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed partial class MetricFormatDialog
    {
        /// <summary>
        /// Holds the definition passed to EditFormat. The load path reads it, ApplyDialog writes
        /// it, and GetFormat returns it.
        /// </summary>
        MetricFormatDefinition _formatDefinition;
        //---------------------------------------------------------------------------------------------
        public MetricFormatDialog()
        {
            this.InitializeComponent();

            // Fills the decimal-places choices in the constructor so SetPlaceDigits on load has
            // items to match. The items are the ints that CollectionUtil.IntList yields for 0, 8
            // and step 1.
            this.DecimalPlacesBox.ItemsSource = CollectionUtil.IntList(0, 8, 1);
        }
        //---------------------------------------------------------------------------------------------
        public MetricFormatDefinition GetFormat()
        {
            return this._formatDefinition;
        }
        //---------------------------------------------------------------------------------------------
        private void SetFormatDefinition(MetricFormatDefinition formatDefinition)
        {
            this._formatDefinition = formatDefinition;
        }
        //---------------------------------------------------------------------------------------------
        private void InitDialogWithDefinition()
        {
            // Reads from _formatDefinition, which must already be set; the Loaded event guarantees
            // this when the dialog is opened through EditFormat.
            this.SetDefaultFormatting(this._formatDefinition.NoFormatting);
            this.SetDecimalSeparator(this._formatDefinition.DecimalSeparator);
            this.SetPlaceDigits(this._formatDefinition.DecimalPlaces);
            this.SetThousandSeparator(this._formatDefinition.ThousandSeparator);
            this.SetMinusSymbol(this._formatDefinition.NegativeNumberFormat);
            this.SetDefaultScaling(this._formatDefinition.NoScaling);
            this.SetKPrefix(this._formatDefinition.ThousandsScalingPrefix);
            this.SetMPrefix(this._formatDefinition.MillionsScalingPrefix);
            this.SetBPrefix(this._formatDefinition.BillionsScalingPrefix);
            // Runs after both check boxes are set, so the enabled states match the loaded values
            // rather than the designer defaults.
            this.UpdateFormatting();
        }
        //---------------------------------------------------------------------------------------------
        private bool ApplyDialog()
        {
            // Copies every control back into the stored definition. The method returns true in all
            // cases, so pressing Ok always closes the dialog.
            this._formatDefinition.NoFormatting = this.GetDefaultFormatting();
            this._formatDefinition.DecimalSeparator = this.GetDecimalSeparator();
            this._formatDefinition.DecimalPlaces = this.GetPlaceDigits();
            this._formatDefinition.ThousandSeparator = this.GetThousandSeparator();
            this._formatDefinition.NegativeNumberFormat = this.GetMinusSymbol();
            this._formatDefinition.NoScaling = this.GetDefaultScaling();
            this._formatDefinition.ThousandsScalingPrefix = this.GetKPrefix();
            this._formatDefinition.MillionsScalingPrefix = this.GetMPrefix();
            this._formatDefinition.BillionsScalingPrefix = this.GetBPrefix();
            return true;
        }
        //---------------------------------------------------------------------------------------------
        void OnWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded rather than in the constructor because the definition arrives through
            // SetFormatDefinition after construction.
            this.InitDialogWithDefinition();
        }
        //---------------------------------------------------------------------------------------------
        void OnDefaultFormatting_Checked_Unchecked(object sender, RoutedEventArgs e)
        {
            // Checking or unchecking either box re-applies both enable rules, not just the one for
            // this box.
            this.UpdateFormatting();
        }
        //---------------------------------------------------------------------------------------------
        void OnDefaultScaling_Checked_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UpdateFormatting();
        }
        //---------------------------------------------------------------------------------------------
        void Ok_Clicked(object sender, RoutedEventArgs e)
        {
            if (this.ApplyDialog())
            {
                // Setting DialogResult on a modal window closes it and makes ShowDialog return
                // true.
                DialogResult = true;
            }
        }
        //---------------------------------------------------------------------------------------------
        private bool GetDefaultFormatting()
        {
            // IsChecked is a nullable bool. .Value assumes the box is never left in the
            // indeterminate state.
            return this.NoFormattingCheckBox.IsChecked.Value;
        }
        //---------------------------------------------------------------------------------------------
        private void SetDefaultFormatting(bool usedefaultFormat)
        {
            this.NoFormattingCheckBox.IsChecked = usedefaultFormat;
        }
        //---------------------------------------------------------------------------------------------
        private DecimalSeparator GetDecimalSeparator()
        {
            return this.DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
        }
        //---------------------------------------------------------------------------------------------
        private void SetDecimalSeparator(DecimalSeparator decimalSeparator)
        {
            // Initialize sets up the combo for the enum type and selects the given value.
            // GetDecimalSeparator reads it back with SelectedEnumValue.
            this.DecimalSeparatorBox.Initialize<DecimalSeparator>(decimalSeparator);
        }
        //---------------------------------------------------------------------------------------------
        private int GetPlaceDigits()
        {
            // Unboxes SelectedValue to int, so an item must be selected. The load path selects the
            // stored DecimalPlaces.
            return (int)this.DecimalPlacesBox.SelectedValue;
        }
        //---------------------------------------------------------------------------------------------
        private void SetPlaceDigits(int placeDigits)
        {
            // Selection is by value, matched against the int items set in the constructor.
            this.DecimalPlacesBox.SelectedValue = placeDigits;
        }
        //---------------------------------------------------------------------------------------------
        private NegativeNumberFormat GetMinusSymbol()
        {
            return this.NegativeFormatBox.SelectedEnumValue<NegativeNumberFormat>();
        }
        //---------------------------------------------------------------------------------------------
        private void SetMinusSymbol(NegativeNumberFormat minusSymbol)
        {
            this.NegativeFormatBox.Initialize<NegativeNumberFormat>(minusSymbol);
        }
        //---------------------------------------------------------------------------------------------
        private ThousandSeparator GetThousandSeparator()
        {
            return this.ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
        }
        //---------------------------------------------------------------------------------------------
        private void SetThousandSeparator(ThousandSeparator thousandSeparator)
        {
            this.ThousandSeparatorBox.Initialize<ThousandSeparator>(thousandSeparator);
        }
        //---------------------------------------------------------------------------------------------
        private bool GetDefaultScaling()
        {
            return this.NoScalingCheckBox.IsChecked.Value;
        }
        //---------------------------------------------------------------------------------------------
        private void SetDefaultScaling(bool useDefaultScaling)
        {
            this.NoScalingCheckBox.IsChecked = useDefaultScaling;
        }
        //---------------------------------------------------------------------------------------------
        private string GetKPrefix()
        {
            // Prefix text is taken as typed; an empty box yields an empty string.
            return this.ThousandsPrefixBox.Text;
        }
        //---------------------------------------------------------------------------------------------
        private void SetKPrefix(string kPrefix)
        {
            this.ThousandsPrefixBox.Text = kPrefix;
        }
        //---------------------------------------------------------------------------------------------
        private string GetMPrefix()
        {
            return this.MillionsPrefixBox.Text;
        }
        //---------------------------------------------------------------------------------------------
        private void SetMPrefix(string mPrefix)
        {
            this.MillionsPrefixBox.Text = mPrefix;
        }
        //---------------------------------------------------------------------------------------------
        private string GetBPrefix()
        {
            return this.BillionsPrefixBox.Text;
        }
        //---------------------------------------------------------------------------------------------
        private void SetBPrefix(string bPrefix)
        {
            this.BillionsPrefixBox.Text = bPrefix;
        }
        //---------------------------------------------------------------------------------------------
        private void UpdateFormatting()
        {
            // These controls are enabled only while NoFormattingCheckBox is unchecked. For
            // example, checking it disables all four numeric-format boxes at once.
            WpfUtil.EnableControls(this.GetDefaultFormatting() == false, this.DecimalSeparatorBox, this.DecimalPlacesBox,
                                   this.ThousandSeparatorBox, this.NegativeFormatBox);

            // Same rule for scaling: the K, M and B prefix boxes are editable only while
            // NoScalingCheckBox is unchecked.
            WpfUtil.EnableControls(this.GetDefaultScaling() == false, this.ThousandsPrefixBox, this.MillionsPrefixBox, this.BillionsPrefixBox);
        }
        //---------------------------------------------------------------------------------------------
        public static bool EditFormat(MetricFormatDefinition formatDefinition, Window owner)
        {
            var dialog = new MetricFormatDialog();
            {
                // The definition must be set before ShowDialog, since the Loaded handler reads it.
                dialog.SetFormatDefinition(formatDefinition);
                dialog.Owner = owner;
            }

            // ShowDialog returns a nullable bool. Closing without Ok gives false, so the method
            // returns false, and the definition has not been written.
            return dialog.ShowDialog().Value;
        }
        //---------------------------------------------------------------------------------------------
    }
}
