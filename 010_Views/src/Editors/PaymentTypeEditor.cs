namespace Editors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using System.CodeDom.Compiler;
    using System.Windows.Markup;
    using Morph.DataDrivers.BridaRen.Model;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for PaymentTypeSelector.xaml
    /// </summary>
    internal sealed partial class PaymentTypeEditor : UserControl, IComponentConnector
    {
        #region Fields

        /// <summary>This controll's payment type.</summary>
        private PaymentType paymentType;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentTypeEditor"/> class.
        /// </summary>
        public PaymentTypeEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the Checked event of the PaymentMode control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PaymentMode_Checked(object sender, RoutedEventArgs e)
        {
            this.UpdateUI();
        }

        private void UpdateUI()
        {
            // The free-text box is usable only while "Other" is chosen. IsChecked is read via
            // .Value, which assumes the radio is never left in the indeterminate (null) state.
            WpfUtil.EnableControls(OtherRadio.IsChecked.Value, this.OtherValueBox); 
        }

        private void UpdateUIFromValue()
        {
            // Only the three known subtypes select a radio. Any other value, or null, leaves the
            // radios as they were.
            if (this.paymentType is PaymentType.CreditCard)
            {
                CreditCardRadio.IsChecked = true;
            }
            else if (this.paymentType is PaymentType.WireTransfer)
            {
                WireTransferRadio.IsChecked = true;
            }
            else if (this.paymentType is PaymentType.Other)
            {
                OtherRadio.IsChecked = true;
                // The stored text is shown again so it can be edited.
                OtherValueBox.Text = ((PaymentType.Other)this.paymentType).Value;
            }
        }

        /// <summary>
        /// Check wheter the value is valid.
        /// </summary>
        /// <returns><c>true</c> if contents could be applied; <c>false</c> if not.</returns>
        public bool IsValid()
        {
            // The two fixed choices need no further input, so only "Other" is validated.
            if (!OtherRadio.IsChecked.Value)
            {
                return true;
            }

            // The label is localized for the validation message about the other payment type's
            // name.
            return ValidationHelper.ValidateTextBox(OtherValueBox, this.GetWord("Name of the other payment type"), false, null, true);
        }

        /// <summary>
        /// Apply the users input to the value.
        /// </summary>
        public void ApplySelection()
        {
            // If no radio is checked, the previous payment type is kept unchanged.
            if (CreditCardRadio.IsChecked.Value)
            {
                this.paymentType = new PaymentType.CreditCard();
            }
            else if (WireTransferRadio.IsChecked.Value)
            {
                this.paymentType = new PaymentType.WireTransfer();
            }
            else if (OtherRadio.IsChecked.Value)
            {
                // Surrounding whitespace is trimmed so that only the typed name is stored.
                this.paymentType = new PaymentType.Other(OtherValueBox.Text.Trim());
            }
        }

        private string GetWord(string en)
        {
            return Localizer.Localize(this, en);
        }

        #region Properties

        /// <summary>
        /// Gets the type of the payment.
        /// </summary>
        /// <returns>The type of the payment.</returns>
        public PaymentType GetPaymentType()
        {
            return this.paymentType;
        }

        /// <summary>
        /// Sets the type of the payment.
        /// </summary>
        /// <param name="value">The type of the payment.</param>
        public void SetPaymentType(PaymentType value)
        {
            this.paymentType = value;
            // The radios are refreshed immediately so the control reflects the value it was given.
            this.UpdateUIFromValue();
        }

        #endregion

    }
}
