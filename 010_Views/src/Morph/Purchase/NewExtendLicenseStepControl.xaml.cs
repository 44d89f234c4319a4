using Views;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Helpers;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace Morph.Purchase
{
    internal class NewExtendLicenseStepControl : WizardPage, IComponentConnector
    {
        internal TextBlock tbNewExtend;

        internal RadioButtonGroup rsProduct;

        internal PrevalidationLabel lblDemoInfo;

        internal PaymentTypeControl ctlPaymentType;

        internal PurchaseOrderControl ctlPurchaseOrder;

        private bool _contentLoaded;

        private string ProductSKU
        {
            get => this.rsProduct.GetSelectedTag() as string;
            set => this.rsProduct.SelectByTag(value);
        }

        private PaymentType PaymentType
        {
            get => this.ctlPaymentType.PaymentType;
            set => this.ctlPaymentType.PaymentType = value;
        }

        private bool UsePurchaseOrder
        {
            get => this.ctlPurchaseOrder.UsePurchaseOrder;
            set => this.ctlPurchaseOrder.UsePurchaseOrder = value;
        }

        private string PurchaseOrder
        {
            get => this.ctlPurchaseOrder.PurchaseOrder;
            set => this.ctlPurchaseOrder.PurchaseOrder = value;
        }

        public override bool HasBackButton => true;

        public override bool HasNextButton => true;

        public NewExtendLicenseStepControl() => InitializeComponent();

        public override void ShowProperties()
        {
            this.tbNewExtend.Text = this.GetWizardState().IsNewPurchaseOffer() ? this.LocalizeText("JHGYuicM50CDJI6kKAfYdw") : this.LocalizeText("H6b47vSSt0m9DyOU0wHuzw");

            this.rsProduct.ClearButtons();

            if (!CollectionUtil.IsListNullOrEmpty(this.GetWizardState().GetOfferProducts()))
            {
                foreach (OfferProductListItem productItem in this.GetWizardState().GetOfferProducts())
                {
                    this.rsProduct.AddButton(this.CreateProductRadioButton(productItem));
                }
            }

            this.ProductSKU = this.GetWizardState().GetProductSku();
            PaymentType = this.GetWizardState().GetPaymentType();
            UsePurchaseOrder = this.GetWizardState().GetIsOptedIn();
            PurchaseOrder = this.GetWizardState().GetCardNumber();

            WpfUtil.SetVisibility(Morph.Licensing.LicenseManager.LicenseInfo.IsDemoLicense(), lblDemoInfo);
        }

        private RadioButton CreateProductRadioButton(OfferProductListItem productItem)
        {
            RadioButton result;

            if (productItem.SpecialPrice == null)
            {
                string text = string.Format(this.LocalizeText("Zbrlw0E5WEWCdjeIGgTuIA"), productItem.Product.HintName, productItem.PurchasePrice.Value.ToString("xPlsmnjl10W7NSRw0H0b3Q"), productItem.PurchasePrice.Currency);
                if (!this.GetWizardState().IsNewPurchaseOffer())
                {
                    text += string.Format("AjDIOlRyv0GhVLO5_MFldA", OfferProductUIHelper.GetOrderCollectionUIItemDescription(productItem));
                }
                result = ControlFactory.CreateLabeledRadioButton(text, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
            }
            else
            {
                TextBlock textBlock = ControlFactory.CreateTextBlock(null, null, HorizontalAlignment.Left, VerticalAlignment.Center, false, false, false, null, null);
                textBlock.Inlines.Add(string.Format(this.LocalizeText("Wo1GuATEV0OOUizSRwNUYw"), productItem.Product.HintName));

                System.Windows.Documents.Run run = new System.Windows.Documents.Run(productItem.StandardPrice.Value.ToString("xPlsmnjl10W7NSRw0H0b3Q"))
                {
                    TextDecorations = TextDecorations.Strikethrough,
                    Foreground = (Brush)base.FindResource("ci7K5026bUKFIzPbJu9_VQ")
                };

                textBlock.Inlines.Add(run);

                string text2 = string.Format("4MIfx8Hs5kG_eopL5ZxASA", productItem.SpecialPrice.Value.Value.ToString("xPlsmnjl10W7NSRw0H0b3Q"), productItem.SpecialPrice.Value.Currency);

                if (!this.GetWizardState().IsNewPurchaseOffer())
                {
                    text2 += string.Format("AjDIOlRyv0GhVLO5_MFldA", OfferProductUIHelper.GetOrderCollectionUIItemDescription(productItem));
                }

                textBlock.Inlines.Add(text2);
                result = ControlFactory.CreateRadioButton(textBlock, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
            }

            result.Tag = productItem.Product.ProductSKU;

            return result;
        }

        public override bool Validate()
        {
            bool result;

            if (string.IsNullOrEmpty(this.ProductSKU))
            {
                this.rsProduct.FocusSelected();

                MessageDialogs.ShowError(this.LocalizeText("L2wXB6xhvDh18PLgfOn1cQ"), this);

                result = false;

                return result;
            }
            
            if (!this.ctlPaymentType.Validate() ||!this.ctlPurchaseOrder.Validate())
            {
                result = false;

                return result;
            }

            return true;
        }

        public override void Apply()
        {
            this.ctlPaymentType.Apply();
            this.GetWizardState().SetPaymentType(PaymentType);
            this.GetWizardState().SetIsOptedIn(UsePurchaseOrder);
            this.GetWizardState().SetCardNumber(PurchaseOrder);
            this.GetWizardState().SetProductSku(this.ProductSKU);
            this.GetWizardState().SetSelectedProduct(Enumerable.SingleOrDefault<OfferProductListItem>(this.GetWizardState().GetOfferProducts(), (OfferProductListItem obj) => obj.Product.ProductSKU == this.GetWizardState().GetProductSku()));
            this.GetWizardState().SetUsesDesktopProLicense(false);
        }

        public override WizardPage MoveNext()
        {
            WizardPage result;

            if (this.GetWizardState().GetIsTermsAccepted())
            {
                result = new CustomerDetailsStepControl();
            }
            else
            {
                result = new ReviewSubmitStepControl();
            }

            return result;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;

            Uri resourceLocator = new Uri("fsl2KEihcE6X1WqEAn2Gkw", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler) => Delegate.CreateDelegate(delegateType, this, handler);

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.tbNewExtend = (TextBlock)target;
                    break;
                case 2:
                    this.rsProduct = (RadioButtonGroup)target;
                    break;
                case 3:
                    this.lblDemoInfo = (PrevalidationLabel)target;
                    break;
                case 4:
                    this.ctlPaymentType = (PaymentTypeControl)target;
                    break;
                case 5:
                    this.ctlPurchaseOrder = (PurchaseOrderControl)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
