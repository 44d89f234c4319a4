/*
 * Checkout page where the customer enters an email address. The box is filled from the checkout
 * state or, failing that, from shared customer info. The trimmed text is saved back to the state
 * and sent to LicenseClient.GetOffer, whose result picks the next page. Errors are shown or
 * collected rather than thrown, and the page then yields null.
 */
using System;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for EmailEntryPage.xaml
    /// </summary>
    internal sealed partial class EmailEntryPage : CheckoutPageBase
    {
        public EmailEntryPage()
        {
            this.InitializeComponent();
            this.EmailBox.SetCaption(Strings.CustomerDetailsScreen_Title);
        }

        public override bool IsNavigationAllowed => true;

        public override bool IsBackAllowed => true;

        public override void PrefillEmail()
        {
            // A saved email takes priority. Shared customer info is read only when the state holds
            // none, and if that is null too the box keeps its current text.
            if (string.IsNullOrEmpty(this.GetCheckoutState().Email))
            {
                Morph.Engine.Licensing.Types.CustomerInfo sharedCustomerInfo = Environment2.Current().GetSharedCustomerInfo();

                if (sharedCustomerInfo != null)
                {
                    SetEmail(sharedCustomerInfo.Email);
                }
            }
            else
            {
                SetEmail(this.GetCheckoutState().Email);
            }
        }

        public override bool ValidateEmail()
        {
            return this.EmailBox.CheckExcelFormulaSafe(this.FormatFieldName(Strings.CustomerDetailsScreen_PostCode), false, null);
        }

        public override void SaveEmail()
        {
           this.GetCheckoutState().Email = GetEmail();
        }

        public override async System.Threading.Tasks.Task<CheckoutPageBase> GetNextPageAsync()
        {
            try
            {
                var offer = await LicenseClient.GetOffer(this.GetCheckoutState().Email);

                this.GetCheckoutState().Offer = offer;


                // The offer's runtime type picks the next page and copies that offer's
                // RequestCustomerDetails flag into the state; any other offer type falls through
                // to the null return.
                switch (offer.Offer)
                {
                    case Morph.DataDrivers.BridaRen.Model.Offer.CollectIntentOffer cio:
                        this.GetCheckoutState().RequestCustomerDetails = cio.RequestCustomerDetails;
                        return new CollectIntentPage();
                        
                    case Morph.DataDrivers.BridaRen.Model.Offer.PurchaseOffer po:
                        this.GetCheckoutState().RequestCustomerDetails = po.RequestCustomerDetails;
                        return new PurchasePage();
                }

            }
            catch (Morph.DataDrivers.BridaRen.DataValidationException dx)
            {
                var message = dx.Message;
                if (!string.IsNullOrEmpty(dx.ValidationSummary))
                {
                    // The validation summary, when present, goes on its own line after the
                    // exception message.
                    message += Environment.NewLine + dx.ValidationSummary;
                }
                MessageDialogs.ShowAlertFromUiThread(message, this);
            }
            catch (Exception ex)
            {

                AppContext2.Collect(ex, null);
            }

            // Reached after any handled exception or an unmatched offer type, yielding null as the
            // next page.
            return default;
        }

        private void OnReturnPressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.ReturnPressed(EventArgs.Empty);
                // Marking the key handled keeps the Return press from reaching further handlers of
                // the routed event.
                e.Handled = true;
            }
        }

        private string GetEmail()
        {
            return this.EmailBox.Text.Trim();
        }

        private void SetEmail(string email)
        {
            this.EmailBox.Text = email;
        }
    }
}
