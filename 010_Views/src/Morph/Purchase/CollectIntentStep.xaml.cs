/*
 * A purchase-wizard page that collects a license option, a license count, a payment type,
 * purchase-order details and notes. ShowProperties copies values from the shared wizard state into
 * the controls, Validate checks them, Apply writes them back, and MoveNext picks the next page.
 * The private properties below convert between the controls and the stored values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.DataDrivers.BridaRen.Model;

namespace Morph.Purchase
{
    /// <summary>
    /// Interaction logic for CollectIntentStepControl.xaml
    /// </summary>
    internal partial class CollectIntentStepControl : WizardPage
    {
        public CollectIntentStepControl()
        {
            InitializeComponent();

            // Offers fixed counts plus a localized single-user entry; index 0 preselects "52".
            cboLicensesCount.ItemsSource = new string[] { "52", "26", "12", "5", "3", LocalizeText("Single user") };
            cboLicensesCount.SelectedIndex = 0;
        }

        public override bool HasBackButton => true;

        public override bool HasNextButton => true;

        public override void ShowProperties()
        {
            // The stored quantity is turned into a product selection by the LicenseDuration
            // setter.
            this.LicenseDuration = this.GetWizardState().GetDesktopProQuantity();
            this.LicensesCountText = this.GetWizardState().GetLicensesCountText();
            this.PaymentType = this.GetWizardState().GetPaymentType();
            this.UsePurchaseOrder = this.GetWizardState().GetIsOptedIn();
            this.PurchaseOrder = this.GetWizardState().GetCardNumber();
            this.Notes = this.GetWizardState().GetNotes();
        }

        public override bool Validate()
        {
            // Zero means neither product option is selected, which is what the LicenseDuration
            // getter returns for any index other than 0 or 1.
            if (this.LicenseDuration == 0)
            {
                // Focus moves to the product selector before the error dialog is shown.
                this.rsProduct.FocusSelected();
                MessageDialogs.ShowError(LocalizeText("Please select a license type"), this);
                return false;
            }

            // The checks run in order and stop at the first failure, so the purchase-order control
            // is not validated while payment is invalid.
            if (!this.ctlPaymentType.Validate())
            {
                return false;
            }

            if (!this.ctlPurchaseOrder.Validate())
            {
                return false;
            }

            return true;
        }

        public override void Apply()
        {
            // The payment control's own Apply runs before any state is written, including the
            // PaymentType read from that control below.
            this.ctlPaymentType.Apply();

            this.GetWizardState().SetDesktopProQuantity(this.LicenseDuration);
            this.GetWizardState().SetLicensesCountText(this.LicensesCountText);
            this.GetWizardState().SetPaymentType(this.PaymentType);
            this.GetWizardState().SetIsOptedIn(this.UsePurchaseOrder);
            this.GetWizardState().SetCardNumber(this.PurchaseOrder);
            this.GetWizardState().SetNotes(this.Notes);

            // This flag is set to true every time this page is applied.
            this.GetWizardState().SetUsesDesktopProLicense(true);
        }

        public override WizardPage MoveNext()
        {
            // When terms are not yet accepted the wizard goes to the review page, otherwise to
            // customer details.
            if (!this.GetWizardState().GetIsTermsAccepted())
            {
                return new ReviewSubmitStepControl();
            }

            return new CustomerDetailsStepControl();
        }

        private PaymentType PaymentType
        {
            get
            {
                return this.ctlPaymentType.PaymentType;
            }

            set
            {
                this.ctlPaymentType.PaymentType = value;
            }
        }

        /// <summary>
        /// Maps rsProduct index 0 to 12 and index 1 to 3, and any other index to 0. The setter
        /// reverses this: 3 selects index 1, while an unknown value such as 6 clears the selection
        /// (-1), which then reads back as 0 and fails Validate.
        /// </summary>
        private int LicenseDuration
        {
            get
            {
                if (this.rsProduct.SelectedIndex == 0)
                {
                    return 12;
                }

                if (this.rsProduct.SelectedIndex == 1)
                {
                    return 3;
                }

                return 0;
            }

            set
            {
                if (value == 12)
                {
                    this.rsProduct.SelectedIndex = 0;
                    return;
                }

                if (value == 3)
                {
                    this.rsProduct.SelectedIndex = 1;
                    return;
                }

                this.rsProduct.SelectedIndex = -1;
            }
        }

        private string LicensesCountText
        {
            get
            {
                // Returns the chosen entry's text, for example "26" or the localized single-user
                // label.
                return this.cboLicensesCount.SelectedItem.ToString();
            }

            set
            {
                this.cboLicensesCount.SelectedItem = value;
            }
        }

        private bool UsePurchaseOrder
        {
            get
            {
                return this.ctlPurchaseOrder.UsePurchaseOrder;
            }

            set
            {
                this.ctlPurchaseOrder.UsePurchaseOrder = value;
            }
        }

        private string PurchaseOrder
        {
            get
            {
                return this.ctlPurchaseOrder.PurchaseOrder;
            }

            set
            {
                this.ctlPurchaseOrder.PurchaseOrder = value;
            }
        }

        private string Notes
        {
            get
            {
                // Only the getter trims, so "  note " is shown unchanged but is stored as "note"
                // on Apply.
                return this.txtNotes.Text.Trim();
            }

            set
            {
                this.txtNotes.Text = value;
            }
        }
    }
}
