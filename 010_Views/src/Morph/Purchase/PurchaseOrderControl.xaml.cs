/*
 * Optional purchase-order entry: a checkbox sets whether the order-number textbox is shown and
 * whether Validate checks it, and the two properties let callers read or preset both values.
 */
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;
using System.Windows;
using Morph.CSContracts.Localization;

namespace Morph.Purchase
{
    internal partial class PurchaseOrderControl : UserControl
    {
        public PurchaseOrderControl()
        {
            InitializeComponent();
        }

        private void chkPurchaseOrder_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(UsePurchaseOrder, txtPurchaseOrder);
        }

        public bool Validate()
        {
            if (UsePurchaseOrder)
            {
                // Only a checked box requires valid input. An unchecked box always passes,
                // whatever the textbox holds.
                if (!txtPurchaseOrder.ValidateInput(Localizer.Localize(this, "Purchase Order Number"), false, null, false))
                {
                    return false;
                }
            }
            return true;
        }

        public bool UsePurchaseOrder
        {
            get
            {
                // Assumes the checkbox never reaches the indeterminate null state, which would
                // make Value throw.
                return chkPurchaseOrder.IsChecked!.Value;
            }
            set
            {
                chkPurchaseOrder.IsChecked = value;
                SetAvailabilityOfControls();
            }
        }

        public string PurchaseOrder
        {
            get
            {
                // Trimmed only on read, so "  PO-1 " comes back as "PO-1", while the setter stores
                // text unchanged.
                return txtPurchaseOrder.Text.Trim();
            }
            set
            {
                txtPurchaseOrder.Text = value;
            }
        }
    }
}
