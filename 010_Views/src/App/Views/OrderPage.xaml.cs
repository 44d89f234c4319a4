/*
 * Implements the order review step of the checkout: it shows a summary of the buyer's choices and
 * places the order when the user moves on. The constructor builds a receipt note that contains a
 * clickable link. RefreshView fills the summary panel from CoreData getters. NextAsync reads the
 * same getters in ProcessOrder to build a PlaceOrderRequest and sends it through LicenseClient. It
 * then hands the result to CoreData.dlx and picks the next page from the kind of result returned.
 * Because the summary and the request share those getters and the same conditions (dlq, dke, dkq),
 * what is sent matches what was displayed.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Helpers;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for OrderPage.xaml
    /// </summary>
    internal sealed partial class OrderPage : CheckoutPageBase
    {
        public OrderPage()
        {
            InitializeComponent();

            // The receipt text is three inlines in reading order: fee text, the link, then VAT
            // text. The link is wired here because it is created in code and does not exist in the
            // XAML.
            ReceiptBlock.Inlines.Add(new Run(StringResources.OrderPage_FeeCaluculatedText));
            var hyperlink = new Hyperlink(new Run(StringResources.OrderPage_Hyperlink));
            hyperlink.Click += Hyperlink_Click;
            hyperlink.KeyDown += Hyperlink_KeyDown;
            ReceiptBlock.Inlines.Add(hyperlink);
            ReceiptBlock.Inlines.Add(new Run(StringResources.OrderPage_VatCommentText));
        }

        private void Hyperlink_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return on the focused link does the same as a click. Setting Handled stops
            // the key event from routing further.
            if (e.Key == Key.Return)
            {
                ActionLogger.StartProcess(StringResources.OrderPage_Hyperlink);
                e.Handled = true;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            ActionLogger.StartProcess(StringResources.OrderPage_Hyperlink);
        }

        private void DetailsHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Passing the page's host window makes it the dialog's owner.
            MessageDialog.Show(StringResources.OrderPage_DetailsTitle, StringResources.OrderPage_DetailsText, Window.GetWindow(this));
        }

        /// <summary>
        /// This page always shows order details, can be navigated to and can be cached; each of
        /// these overrides returns a fixed true.
        /// </summary>
        public override bool ShowsOrderDetails()
        {
            return true;
        }

        public override bool IsNavigable()
        {
            return true;
        }

        public override bool IsCacheable()
        {
            return true;
        }

        public override string GetHeaderText()
        {
            return StringResources.OrderPage_HeaderText;
        }

        public override bool IsTermsAccepted()
        {
            return TermsBox.IsChecked.Value;
        }

        public override void RefreshView()
        {
            // The summary is rebuilt on every refresh so it reflects the current CoreData values.
            UpdateOrderSummaryView();
            // The receipt note is visible only when dlq() is false, which is the same case in
            // which no address block is shown.
            WpfUtil.SetVisibility(!CoreData.dlq(), ReceiptBlock);
        }

        public override async Task<CheckoutPageBase> NextAsync()
        {
            try
            {
                // Any exception from placing the order, or from dlx, is caught below and turned
                // into an OrderFailurePage that carries the exception message.
                var placeOrderResult = await ProcessOrder();
                // The result is passed to dlx before branching, so it is recorded whichever page
                // follows.
                CoreData.dlx(placeOrderResult);

                // The result kind is matched by type test. A result that matches none of the three
                // kinds makes the method return null.
                if (placeOrderResult is PlaceOrderResult.SentForManualProcessing)
                {
                    return new ManualProcessingPage();                    
                }
                else if (placeOrderResult is PlaceOrderResult.EmailVerificationRequired)
                {
                    return new EmailVerificationPage();
                }
                else if (placeOrderResult is PlaceOrderResult.PlacedAutomaticaly)
                {
                    return new OrderPlacedAutomaticalyPage();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return new OrderFailurePage(ex.Message);
            }
        }

        private void UpdateOrderSummaryView()
        {
            // Existing rows are cleared first so that repeated refreshes do not pile up duplicate
            // rows.
            SummaryPanel.ClearFields();
            SummaryPanel.UpdateGroupHeader(StringResources.OrderPage_OrderSummaryHeaderText);

            if (CoreData.dkm() != null)
            {
                SummaryPanel.AddField(StringResources.OrderPage_DiscountCodeCaption, OfferProductUIHelper.GetOrderReviewUILicenseText(CoreData.dkm()));
            }


            // When dke() is true, the license count text is shown. Otherwise the logon name is
            // shown, followed by an extra note line.
            if (CoreData.dke())
            {
                SummaryPanel.AddField(StringResources.OrderPage_LicenseCountCaption, CoreData.dki());
            }
            else
            {
                SummaryPanel.AddField(StringResources.OrderPage_UserAccountCaption, LicensingUtil.GetUserLogonName());
                SummaryPanel.AddEmptyLine(StringResources.OrderPage_NotAdvanceVersionText);
            }

            SummaryPanel.AddField(StringResources.OrderPage_EmailCaption, CoreData.dkc());


            // Customer details appear only when dlq() is true. Optional values are skipped when
            // they are empty or null. The second address line gets an empty caption so that it
            // sits under Address, and the state row uses dlk() as its caption.
            if (CoreData.dlq())
            {

                SummaryPanel.AddField(StringResources.OrderPage_FullNameCaption, CoreData.dkw());
                if (!string.IsNullOrEmpty(CoreData.dky()))
                {
                    SummaryPanel.AddField(StringResources.OrderPage_OrganizationCaption, CoreData.dky());
                }
                SummaryPanel.AddField(StringResources.OrderPage_Country, CoreData.dlg().Name);
                SummaryPanel.AddField(StringResources.OrderPage_Address, CoreData.dlc());
                if (!string.IsNullOrEmpty(CoreData.dle()))
                {
                    SummaryPanel.AddField(string.Empty, CoreData.dle());
                }
                SummaryPanel.AddField(StringResources.OrderPage_City, CoreData.dlm());
                if (!string.IsNullOrEmpty(CoreData.dlo()))
                {
                    SummaryPanel.AddField(StringResources.OrderPage_Zip, CoreData.dlo());
                }
                if (CoreData.dli() != null)
                {
                    SummaryPanel.AddField(CoreData.dlk(), CoreData.dli().Name);
                }
                if (!string.IsNullOrEmpty(CoreData.dla()))
                {
                    SummaryPanel.AddField(StringResources.OrderPage_TaxId, CoreData.dla());
                }
            }


            if (CoreData.dkq())
            {
                SummaryPanel.AddField(StringResources.OrderPage_PurchaseOrder, CoreData.dks());
            }
            SummaryPanel.AddField(StringResources.OrderPage_PaymentMethod, CoreData.dko().ToString());

            // Notes are listed only for the dke() case and only when they are not empty.
            if (CoreData.dke() && !string.IsNullOrEmpty(CoreData.dku()))
            {
                SummaryPanel.AddField(StringResources.OrderPage_Notes, CoreData.dku());
            }
        }

        private async Task<PlaceOrderResult> ProcessOrder()
        {
            // PurchaseOrder becomes an F# Some holding dks() when dkq() is true, and None
            // otherwise. dls() is converted to an F# option by the same kind of cast.
            var request = new PlaceOrderRequest
            {
                Email = CoreData.dkc(),                
                OrderLine = new OrderLine(CoreData.dly(), Environment2.GetCurrentVersion()),
                PaymentType = CoreData.dko(),
                PurchaseOrder = CoreData.dkq() ? (Microsoft.FSharp.Core.FSharpOption<string>)CoreData.dks() : Microsoft.FSharp.Core.FSharpOption<string>.None,
                ReceivedOffer = (Microsoft.FSharp.Core.FSharpOption<ReceivedOffer>)CoreData.dls()
            };

            // This uses the same condition as the summary, so address data is sent exactly when it
            // was shown. A null dli() becomes the None state; otherwise the state is sent by its
            // two-letter code.
            if (CoreData.dlq())
            {
                request.CustomerDetails = new CustomerDetails
                {
                    PersonFullName = CoreData.dkw(),
                    Organization = CoreData.dky(),
                    TaxId = CoreData.dla(),
                    CustomerAddress = new CustomerAddress
                    {
                        AddressLine1 = CoreData.dlc(),
                        AddressLine2 = CoreData.dle(),
                        City = CoreData.dlm(),
                        Country = CoreData.dlg(),
                        State = CoreData.dli() == null ? (CustomerCountryState)new CustomerCountryState.None() : new CustomerCountryState.StateTwoLetterISOCode(CoreData.dli().TwoLetterCode),
                        Zip = CoreData.dlo()
                    },
                };
            }
            // The intent payload with the license count and notes is attached only when dke() is
            // true.
            if (CoreData.dke())
            {
                request.Intent = new IntentPayload()
                {
                    LicensesCountText = CoreData.dki(),
                    Notes = CoreData.dku()
                };
            }
            // The finished request is handed to dlv before the network call. The awaited result
            // then goes back to NextAsync.
            CoreData.dlv(request);
            return await LicenseClient.PlaceOrderAsync(request);
        }

    }
}
