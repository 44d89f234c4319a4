/*
 * Runs a page that lists offer products as radio options and gathers payment type, invoice request
 * and billing reference, keeping them in the shared context returned by GetContext(). UpdateView
 * fills the options and panels from the context. ValidateSelection gates leaving the page, and
 * SaveSelection writes the inputs back and works out the chosen offer. GetNextStep then picks the
 * payment step or the review step from the context's payment state.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Helpers;
using Morph.DataDrivers.BridaRen.Model;

namespace AnalysisViews
{
    /// <summary>
    /// Interaction logic for ProductPaymentSelectionPage.xaml
    /// </summary>
    internal sealed partial class ProductPaymentSelectionPage : PageBase
    {
        public ProductPaymentSelectionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true unconditionally; input checks are done in ValidateSelection, not here.
        /// </summary>
        public override bool IsBackAllowed
        {
            get { return true; }
        }

        public override bool IsNextAllowed
        {
            get { return true; }
        }

        public override void UpdateView()
        {
            // The caption wording depends on whether the context holds a single order or several.
            if (GetContext().IsSingleOrder())
            {
                this.lblCaption.Text = Translate(StringTable.Get(-1667595668));
            }
            else
            {
                this.lblCaption.Text = Translate(StringTable.Get(-1667595658));
            }

            // Old options are cleared first so that calling UpdateView again does not add
            // duplicates.
            this.cmbProducts.ClearOptions();

            // A null or empty offer list leaves the product list with no options.
            if (!CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetContext().GetOfferProducts()))
            {
                foreach (OfferProductListItem item in GetContext().GetOfferProducts())
                {
                    this.cmbProducts.AddOption(CreateProductOption(item));
                }
            }

            // Runs after the loop so the options, tagged with their SKUs, already exist when the
            // stored SKU is selected.
            SetSelectedSku(GetContext().GetSelectedProductSku());
            SetPaymentType(GetContext().GetPaymentType());
            SetInvoiceRequested(GetContext().GetInvoiceRequested());
            SetBillingReference(GetContext().GetBillingReference());

            // The message block is visible only while the license manager reports activation.
            WpfUtil.SetVisibility(LicenseManager.Instance().IsActivated(), this.messageBlock);
        }

        /// <summary>
        /// Builds one option in one of two layouts: plain text with name, purchase price and
        /// currency when there is no special price, or a text block with the standard price struck
        /// through followed by the special price. With several orders, the collection description
        /// is appended in both layouts.
        /// </summary>
        private RadioButton CreateProductOption(OfferProductListItem item)
        {
            RadioButton option = null;

            if (item.SpecialPrice == null)
            {
                string text = string.Format(Translate(StringTable.Get(-1667595371)),
                                            item.Product.HintName,
                                            item.PurchasePrice.Value.ToString(StringTable.Get(-1667696318)),
                                            item.PurchasePrice.Currency);

                if (!GetContext().IsSingleOrder())
                {
                    text += string.Format(StringTable.Get(-1667595329), OfferProductUIHelper.GetOrderCollectionUIItemDescription(item));
                }

                option = MenuItemFactory.CreateRadioButton(text, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
            }
            else
            {
                TextBlock content = MenuItemFactory.CreateTextBlock(null, null, HorizontalAlignment.Left, VerticalAlignment.Center, false, false, false, null);

                content.Inlines.Add(string.Format(Translate(StringTable.Get(-1667595342)), item.Product.HintName));

                // The struck-through standard price is shown as a number only, without its
                // currency.
                content.Inlines.Add(new Run(item.StandardPrice.Value.ToString(StringTable.Get(-1667696318)))
                {
                    TextDecorations = TextDecorations.Strikethrough,
                    Foreground = (Brush)this.FindResource(StringTable.Get(-1667726209))
                });

                string specialPriceText = string.Format(StringTable.Get(-1667595323),
                                                        item.SpecialPrice.Value.Value.ToString(StringTable.Get(-1667696318)),
                                                        item.SpecialPrice.Value.Currency);

                if (!GetContext().IsSingleOrder())
                {
                    specialPriceText += string.Format(StringTable.Get(-1667595329), OfferProductUIHelper.GetOrderCollectionUIItemDescription(item));
                }

                content.Inlines.Add(specialPriceText);

                option = MenuItemFactory.CreateRadioButtonWithContent(content, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
            }

            // The SKU tag is the value GetSelectedSku reads back and SaveSelection uses to find
            // the offer.
            option.Tag = item.Product.ProductSKU;

            return option;
        }

        /// <summary>
        /// Checks stop at the first failure: missing product first, then the payment panel, then
        /// the billing panel.
        /// </summary>
        public override bool ValidateSelection()
        {
            if (string.IsNullOrEmpty(GetSelectedSku()))
            {
                this.cmbProducts.FocusOptions();

                MessageBoxService.Show(Translate(StringTable.Get(-1667662271)), this);

                return false;
            }

            if (!this.pnlPaymentMethod.ValidateInput())
            {
                return false;
            }

            if (!this.pnlBillingDetails.ValidateInput())
            {
                return false;
            }

            return true;
        }

        public override void SaveSelection()
        {
            // Panel input is committed before its payment type is read.
            this.pnlPaymentMethod.CommitInput();

            GetContext().SetPaymentType(GetPaymentType());
            GetContext().SetInvoiceRequested(GetInvoiceRequested());
            GetContext().SetBillingReference(GetBillingReference());
            // The SKU must be stored first because the next line reads it back from the context to
            // look up the offer.
            GetContext().SetSelectedProductSku(GetSelectedSku());
            // SingleOrDefault stores null when no offer matches and throws if several offers share
            // the SKU.
            GetContext().SetSelectedOffer(GetContext().GetOfferProducts()
                .SingleOrDefault(e => e.Product.ProductSKU == GetContext().GetSelectedProductSku()));
            // The context is marked unmodified once all values are saved.
            GetContext().SetModified(false);
        }

        public override PageBase GetNextStep()
        {
            // An unsettled payment leads to the payment step; otherwise the flow goes straight to
            // review.
            if (!GetContext().IsPaymentSettled())
            {
                return new PaymentStep();
            }

            return new ReviewStep();
        }

        private string GetSelectedSku()
        {
            // A selected value that is not a string yields null, which ValidateSelection treats as
            // no selection.
            return this.cmbProducts.GetSelectedValue() as string;
        }

        private void SetSelectedSku(string sku)
        {
            this.cmbProducts.SelectValue(sku);
        }

        private PaymentType GetPaymentType()
        {
            return this.pnlPaymentMethod.GetPaymentType();
        }

        private void SetPaymentType(PaymentType paymentType)
        {
            this.pnlPaymentMethod.SetPaymentType(paymentType);
        }

        private bool GetInvoiceRequested()
        {
            return this.pnlBillingDetails.GetInvoiceRequested();
        }

        private void SetInvoiceRequested(bool invoiceRequested)
        {
            this.pnlBillingDetails.SetInvoiceRequested(invoiceRequested);
        }

        private string GetBillingReference()
        {
            return this.pnlBillingDetails.GetBillingReference();
        }

        private void SetBillingReference(string billingReference)
        {
            this.pnlBillingDetails.SetBillingReference(billingReference);
        }
    }
}
