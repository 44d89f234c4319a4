/*
 * Asks for the buyer's email address. The field is prefilled from the wizard state or, when none
 * is stored, from the current license's customer info. Next runs asynchronously: it requests an
 * offer for the address held in the wizard state and records the received offer. It then picks the
 * following page by offer type: a collect-intent offer leads to CollectIntentStepControl and a
 * purchase offer to NewExtendLicenseStepControl. Any other offer, or an error, yields null. Apply
 * must run before MoveNextAsync, because the request reads the address from the wizard state
 * rather than from the text box.
 */
using Morph.CSContracts;
using Morph.Licensing;
using static Morph.DataDrivers.BridaRen.Model.Offer;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Morph.Purchase
{
    internal partial class EmailStepControl : WizardPage
    {
        /// <summary>
        /// Placeholder text shown while the email box is empty.
        /// </summary>
        private const string WaterMarkEmail = "username@example.com";

        public EmailStepControl()
        {
            InitializeComponent();

            txtEmail.SetPlaceholder(WaterMarkEmail);
        }

        #region IStepControl Properties

        public override bool HasNextButton
        {
            get { return true; }
        }

        /// <summary>
        /// Marks the page as asynchronous, matching the MoveNextAsync override below.
        /// </summary>
        public override bool IsAsync
        {
            get { return true; }
        }

        #endregion

        #region IStepControl Methods

        public override void ShowProperties()
        {
            if(string.IsNullOrEmpty(GetWizardState().GetEmailAddress()))
            {
                // Customer info is consulted only when the wizard state holds no address. If it is
                // null, the box is left as it is.
                var customerInfo = LicenseManager.LicenseInfo.GetCustomerInfo();

                if(customerInfo != null)
                    Email = customerInfo.Email;
            }
            else
            {
                Email = GetWizardState().GetEmailAddress();
            }
        }

        public override bool Validate()
        {
            return txtEmail.ValidateInput(LocalizeText(Strings.RequiredEmail), false, null, false);
        }

        public override void Apply()
        {
            GetWizardState().SetEmailAddress(Email);
        }

        public override async Task<WizardPage> MoveNextAsync()
        {
            try
            {
                var receivedOffer = await MorphServicesHelper.RequestOffer(GetWizardState().GetEmailAddress());

                GetWizardState().SetReceivedOffer(receivedOffer);

                var collectOffer = receivedOffer.Offer as CollectIntentOffer;

                if (collectOffer != null)
                {
                    // The offer's RequestCustomerDetails flag is stored as the terms-accepted
                    // value in the wizard state.
                    GetWizardState().SetIsTermsAccepted(collectOffer.RequestCustomerDetails);

                    return new CollectIntentStepControl();
                }

                var purchaseOffer = receivedOffer.Offer as PurchaseOffer;

                if(purchaseOffer != null)
                {
                    GetWizardState().SetIsTermsAccepted(purchaseOffer.RequestCustomerDetails);

                    return new NewExtendLicenseStepControl();
                }

                // Returned for an offer of any type other than the two handled above.
                return null;
            }
            catch(Morph.DataDrivers.BridaRen.DataValidationException ex)
            {
                var errorMessage = ex.Message;

                // When the server supplies a validation summary, it is appended to the message
                // after a blank line.
                if(!string.IsNullOrEmpty(ex.ValidationSummary))
                    errorMessage += "\r\n\r\n" + ex.ValidationSummary;

                MessageDialogs.ShowError(errorMessage, this);
            }
            catch(Exception ex)
            {
                // Any other failure goes to the global handler. Both catch paths fall through to
                // return null.
                Global.HandleException(ex);
            }

            return null;
        }

        #endregion

        #region Events Handlers

        private void txtEmail_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                // Pressing Enter raises Activated. The key is then marked handled so no later
                // handler processes it.
                OnActivated(EventArgs.Empty);

                e.Handled = true;
            }
        }

        #endregion

        #region Properties

        private string Email
        {
            get { return txtEmail.Text.Trim(); }
            set { txtEmail.Text = value; }
        }

        #endregion
    }
}
