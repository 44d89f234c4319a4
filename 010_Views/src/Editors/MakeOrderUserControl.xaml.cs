/*
 * Presents one wizard page where the user picks an offered product, a payment type and the
 * additional-service details. OnUpdateUI rebuilds the product radio buttons from the view model
 * and restores earlier choices, OnValidateUI checks them in a fixed order, and SaveSelection
 * writes them back to the same view model, which is the state shared with other pages. Each radio
 * carries its product SKU in Tag, so the selection travels as a SKU string and is resolved back to
 * the offered product on save. CreateNextPage then picks the review page from the view model's
 * contract state.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Helpers;
using Morph.DataDrivers.BridaRen.Model;


namespace Editors
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [SuppressMessage("ReSharper", "RedundantNullCheckOfConstantInConditionalAccessInCSharp7")]
    internal sealed partial class MakeOrderUserControl : WizardPageBase
    {
        public MakeOrderUserControl()
        {
            InitializeComponent();
        }

        public override bool CanNavigateBack
        {
            get { return true; }
        }

        public override bool CanNavigateForward
        {
            get { return true; }
        }

        public override void OnUpdateUI()
        {
            if (ViewModel.IsBusinessOwner)
            {
                PriceLabel.Text = StringTable.TbkDescriptionSelfEmployedForBusiness;
            }
            else
            {
                PriceLabel.Text = StringTable.TbkDescriptionSelfEmployed;
            }
                
            // Cleared first so that repeated updates do not stack duplicate radios.
            ProductOptions.Clear();

            // A null or empty offer list leaves the group with no radios, so validation later
            // fails on the missing selection.
            if (!CollectionUtil.IsListNullOrEmpty(ViewModel.OfferedProducts))
            {
                foreach (var item in ViewModel.OfferedProducts)
                {
                    ProductOptions.AddRadio(GetRadioFor(item));   
                }
            }
           

            // Restored after the radios are rebuilt; the stored value is a SKU matching the Tags
            // set in GetRadioFor.
            setCurrentSelfEmployed(ViewModel.SelectedSelfEmployed);
            setPaymentType(ViewModel.SelectedPaymentTypeSelfEmployed);
            setAdditionalServiceSelfEmployed(ViewModel.AdditionalServiceSelfEmployedChecked);
            setCandidateKeeperTaxNumberSelfEmployed(ViewModel.AdditionalServiceSelfEmployedTaxNumber);
            
            // The summary panel is shown only while the order context reports first input.
            WpfUtil.SetVisibility(OrderContext.GetInstance().IsFirstInput(), SummaryPanel);
        }

        /// <summary>
        /// Builds one option. Without a special price the label is plain text: hint name,
        /// separator, formatted purchase price, space, currency. With one, a text block shows the
        /// standard price struck through in a resource colour, followed by the special price and
        /// its currency. Non-business owners also get the order-collection description appended in
        /// both cases.
        /// </summary>
        private RadioButton GetRadioFor(OfferProductListItem e)
        {
            RadioButton ret = null;

            if (e.SpecialPrice == null)
            {
                var s = e.Product.HintName + StringTable.ElementSeparator
                + e.PurchasePrice.Value.ToString(StringTable.MoneyNumericFormat)
                + StringTable.S0Space
                + e.PurchasePrice.Currency;

                if (!ViewModel.IsBusinessOwner)
                {
                    s = s  
                    + StringTable.S0Space
                    + OfferProductUIHelper.GetOrderCollectionUIItemDescription(e);
                }

                ret = ControlFactory.GetRadioButtonWithShadow(s);

            }
            else
            {
                var tbk = ControlFactory.GetNewTextBlock();

                tbk.Inlines.Add(e.Product.HintName + StringTable.ElementSeparator);

                tbk.Inlines.Add(new Run(e.StandardPrice.Value.ToString(StringTable.MoneyNumericFormat))
                {
                    TextDecorations = TextDecorations.Strikethrough,
                    Foreground = (Brush)FindResource(StringTable.ResourceOfferPriceStrikethroughColor)
                });
                var sspr = StringTable.S0Space
                    + e.SpecialPrice.Value.Value.ToString(StringTable.MoneyNumericFormat)
                    + StringTable.S0Space
                    + e.SpecialPrice.Value.Currency;

                if (!ViewModel.IsBusinessOwner)
                {
                    sspr = sspr + StringTable.S0Space + OfferProductUIHelper.GetOrderCollectionUIItemDescription(e);
                }
             
                tbk.Inlines.Add(sspr);

                ret = ControlFactory.GetRadioButtonWithShadow(tbk);
            }

            // The SKU in Tag is what the group reports as its checked value and what SaveSelection
            // looks up.
            ret.Tag = e.Product.ProductSKU;
            return ret;
        }

        public override bool OnValidateUI()
        {
            // Checks stop at the first failure: a missing product choice marks the options invalid
            // and shows a notification, then payment, then address are validated.
            if (string.IsNullOrEmpty(getCurrentRadioSelfEmployed()))
            {
                ProductOptions.MarkInvalid();
                MessageService.ShowNotification(StringTable.MissingSelectedOfferSelfEmployed, this);
                return false;
            }
        
            if (!PaymentSelector.onValidate())
            {
                return false;
            }
        
            if (!AddressSelector.OnValidate())
            {
                return false;
            }

            return true;
        }

        public override void SaveSelection()
        {
            // Called before Payment is read back below.
            PaymentSelector.onSave();
            ViewModel.SelectedPaymentTypeSelfEmployed = getPaymentType();
            ViewModel.AdditionalServiceSelfEmployedChecked = getAdditionalServiceSelfEmployed();
            ViewModel.AdditionalServiceSelfEmployedTaxNumber = getCandidateKeeperTaxNumberSelfEmployed();
            ViewModel.SelectedSelfEmployed = getCurrentRadioSelfEmployed();

            // SingleOrDefault gives null when no offered product has the selected SKU and throws
            // if more than one does.
            ViewModel.SelectedSelfEmployedPricePlan =
                ViewModel.OfferedProducts.SingleOrDefault(e => e.Product.ProductSKU == ViewModel.SelectedSelfEmployed);

            // Reset on every save regardless of the choices made.
            ViewModel.ShowAdditionalService = false;
        }

        public override WizardPageBase CreateNextPage()
        {
            // A contract that is not the first goes to the order review page, a first contract to
            // the general review page.
            if(!ViewModel.IsFirstContract())
            {
                return new OrderReviewPage();
            } 
            else
            {
                return new ReviewPage();
            }
        }

        private string getCurrentRadioSelfEmployed()
        {
            return ProductOptions.CheckedValue as string;
        }

        private void setCurrentSelfEmployed(string value)
        {
            ProductOptions.SetCheckedValue(value);
        }
        
        private PaymentType getPaymentType()
        {
            return PaymentSelector.Payment;
        }

        private void setPaymentType(PaymentType value)
        {
            PaymentSelector.Payment = value;
        }

        /// <summary>
        /// The additional-service flag is stored in and read from the address selector's IsAbsent
        /// property.
        /// </summary>
        private bool getAdditionalServiceSelfEmployed()
        {
            return AddressSelector.IsAbsent;
        }

        private void setAdditionalServiceSelfEmployed(bool value)
        {
            AddressSelector.IsAbsent = value;
        }

        private string getCandidateKeeperTaxNumberSelfEmployed()
        {
            return AddressSelector.TaxNumber;
        }

        private void setCandidateKeeperTaxNumberSelfEmployed(string value)
        {
            AddressSelector.TaxNumber = value;
        }
    }
}
