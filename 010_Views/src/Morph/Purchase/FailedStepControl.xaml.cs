/*
 * Shows an error message with a copy button. When the page is shown, it asynchronously loads a
 * fallback email for the unreachable-service case. If that load fails, it fills defaults from the
 * stored email address and reports the exception.
 */
using Morph.DataDrivers.BridaRen.Model;
using System;

namespace Morph.Purchase
{
    internal partial class FailedStepControl : WizardPage
    {
        #region Constructor

        public FailedStepControl(string message)
        {
            InitializeComponent();

            lblError.Text = message;
            lblError.AddCopyButton(null, false);
        }

        #endregion

        #region IStepControl Methods

        /// <summary>
        /// Being async void, this returns before the fallback email model arrives.
        /// </summary>
        public override async void ShowProperties()
        {
            try
            {
                var fallbackEmail = await MorphServicesHelper.BuildFallbackEmail(FallbackEmailReason.BridaRenUnreachable, GetWizardState().GetOrderRequest());

                ctlFallbackEmail.SetModel(fallbackEmail);
            }
            catch(Exception ex)
            {
                ctlFallbackEmail.SetDefaultProperties(GetWizardState().GetEmailAddress());

                Global.HandleException(ex);
            }
        }

        #endregion
    }
}
