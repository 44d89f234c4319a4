/*
 * Hands the current order to an embedded payment panel, opens the order's payment URL in a browser
 * on submit, and passes the panel's purchase events on to the base page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Model;

namespace Editors
{
    /// <summary>
    /// Interaction logic for RedeemChequeOrderControl.xaml
    /// </summary>
    internal sealed partial class PaymentPage : PageBase
    {
        public PaymentPage()
        {
            InitializeComponent();
        }


        public override void ShowProperties()
        {
            paymentPanel.SetPurchaseContext(Order);
        }

        private void SubmitButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The browser opens only for an automatically placed order with a non-empty payment
            // URL; either way, the panel is then shown and both Pay and Cancel are disabled.
            if (Order.Response is PlaceOrderResult.PlacedAutomaticaly placed && !string.IsNullOrEmpty(placed.PaymentUrl))
            {
                BrowserLauncher.Open(placed.PaymentUrl, null);
                WpfUtil.SetVisibility(true, paymentPanel);
                WpfUtil.EnableControls(false, PayButton, CancelButton);
            }


            WpfUtil.SetVisibility(true, paymentPanel);
            WpfUtil.EnableControls(false, PayButton, CancelButton);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            WpfUtil.SetVisibility(true, paymentPanel);
            WpfUtil.EnableControls(false, PayButton, CancelButton);
        }

        /// <summary>
        /// On completion this page is replaced by a new result page.
        /// </summary>
        private void PaymentPanel_PurchaseCompleted(object sender, EventArgs e)
        {
            ShowPage(new ResultPage());
        }

        /// <summary>
        /// The same event args are raised again, so listeners on this page see the panel's events
        /// unchanged.
        /// </summary>
        private void PaymentPanel_PurchaseStarted(object sender, EventArgs e)
        {
            RaisePurchaseStarted(e);
        }

        private void PaymentPanel_PurchaseResultReceived(object sender, EventArgs e)
        {
            RaisePurchaseResultReceived(e);
        }
    }
}
