/*
 * The review step of a purchase wizard: it shows the wizard state as rows in a review control and,
 * when Next is pressed, builds a PlaceOrderRequest from that same state and sends it through
 * MorphServicesHelper. The returned PlaceOrderResult is saved back into the state and decides the
 * next page: manual processing, email verification or automatic placement. Any exception leads to
 * a failure page showing its message. Next is allowed only while the terms checkbox is checked.
 * SentForManualProcessingStepControl is a code-built page with a description and a contact link.
 */
using Morph.CSContracts;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Helpers;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using Morph.WebHook.Client;
using Views;
using static Morph.CSContracts.Util.WpfUtil;
using Window = System.Windows.Window;

namespace Morph.Purchase;

internal partial class ReviewSubmitStepControl : WizardPage
{
    /// <summary>
    /// Builds the address info label from three inlines: localized text, a hyperlink showing the
    /// support email, then more localized text. The link handles both Click and Enter so it works
    /// from the mouse and the keyboard.
    /// </summary>
    public ReviewSubmitStepControl()
    {
        this.InitializeComponent();
        this.lblAddressInfo.GetInlines().Add(new System.Windows.Documents.Run(LocalizeText(nameof(Strings.Purchase_AddressInfoBefore))));
        var lnk = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(Strings.Common_SupportEmail));
        lnk.Click += this.lnkEmail_Click;
        lnk.KeyDown += this.lnkEmail_KeyDown;
        this.lblAddressInfo.GetInlines().Add(lnk);
        this.lblAddressInfo.GetInlines().Add(new System.Windows.Documents.Run(LocalizeText(nameof(Strings.Purchase_AddressInfoAfter))));
    }

    public override bool HasBackButton => true;

    public override bool HasNextButton => true;

    public override bool IsAsync => true;

    public override string? NextButtonText => LocalizeText(nameof(Strings.Purchase_NextButtonText));

    /// <summary>
    /// Next is enabled only while the terms checkbox is checked.
    /// </summary>
    public override bool CanMoveNext => this.chkTermsConditions.IsChecked!.Value;

    /// <summary>
    /// The review is rebuilt every time the page is shown, so edits made on earlier pages appear
    /// here. The address info label is shown only when GetIsTermsAccepted is false.
    /// </summary>
    public override void ShowProperties()
    {
        this.CreateReview();
        SetVisibility(!this.GetWizardState().GetIsTermsAccepted(), this.lblAddressInfo);
    }

    /// <summary>
    /// The result is stored in the wizard state before the next page is chosen. Exceptions from
    /// PlaceOrder or from storing the result are turned into a FailedStepControl carrying
    /// e.Message.
    /// </summary>
    public override async Task<WizardPage> MoveNextAsync()
    {
        try
        {
            var result = await this.PlaceOrder();
            this.GetWizardState().SetOrderResult(result);

            WizardPage? toShow = result switch
            {
                PlaceOrderResult.SentForManualProcessing _ => new SentForManualProcessingStepControl(),
                PlaceOrderResult.EmailVerificationRequired _ => new EmailVerificationStepControl(),
                PlaceOrderResult.PlacedAutomaticaly _ => new PlacedAutomaticallyStepControl(),
                _ => null
            };
            // Null is returned for a PlaceOrderResult case not listed above.
            return toShow;
        }
        catch (Exception e)
        {
            // return to failed screen
            return new FailedStepControl(e.Message);
        }
    }

    /// <summary>
    /// Rows are cleared first so that showing the page again does not duplicate them. Row order is:
    /// header, vendor offer, placed-for, email, customer details when terms are accepted, purchase
    /// order, payment type, then vendor notes for desktop pro.
    /// </summary>
    private void CreateReview()
    {
        this.ctlReview.ClearRows();
        this.ctlReview.AddHeaderRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitOrderHeader)));
        if (this.GetWizardState().GetReceivedOffer() is not null)
        {
            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitOfferFromVendor)), OfferProductUIHelper.GetOrderReviewUILicenseText(this.GetWizardState().GetProduct()));
        }

        // Desktop pro orders show the licenses count text. Other orders show the user's logon name
        // plus a highlighted description row.
        if (this.GetWizardState().GetUsesDesktopProLicense())
        {
            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitPlacedFor)), this.GetWizardState().GetLicensesCountText());
        }
        else
        {
            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitPlacedForVoluntierValue)), LicensingUtil.GetUserLogonName());
            this.ctlReview.AddHighlightedRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitPlacedForVoluntierDescription)));
        }

        this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitEmail)), this.GetWizardState().GetEmailAddress());
        if (this.GetWizardState().GetIsTermsAccepted())
        {
            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitFullName)), this.GetWizardState().GetPersonFullName());
            if (!string.IsNullOrEmpty(this.GetWizardState().GetOrganization()))
            {
                this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitOrganization)), this.GetWizardState().GetOrganization());
            }

            // The country is dereferenced without a null check, so it must be set whenever terms
            // are accepted.
            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitCountry)), this.GetWizardState().GetCountry()!.Name);
            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitAddress1)), this.GetWizardState().GetAddressLine1());
            if (!string.IsNullOrEmpty(this.GetWizardState().GetAddressLine2()))
            {
                // The second address line gets an empty caption so it sits under the first line as
                // a continuation.
                this.ctlReview.AddTextPairRow(string.Empty, this.GetWizardState().GetAddressLine2());
            }

            this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitCity)), this.GetWizardState().GetCity());
            if (!string.IsNullOrEmpty(this.GetWizardState().GetPostalCode()))
            {
                this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitZipCode)), this.GetWizardState().GetPostalCode());
            }

            if (this.GetWizardState().GetState() is not null)
            {
                // The caption for the state row comes from the wizard state, not from a fixed
                // localized string.
                this.ctlReview.AddTextPairRow(this.GetWizardState().GetStateCaption(), this.GetWizardState().GetState().Name);
            }

            if (!string.IsNullOrEmpty(this.GetWizardState().GetTaxId()))
            {
                this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitTaxId)), this.GetWizardState().GetTaxId());
            }
        }

        if (this.GetWizardState().GetIsOptedIn())
        {
            this.ctlReview.AddTextPairRow(Strings.Purchase_ReviewSubmitPurchaseOrder, this.GetWizardState().GetCardNumber());
        }

        this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitPaymentType)), this.GetWizardState().GetPaymentType().ToString());

        if (this.GetWizardState().GetUsesDesktopProLicense())
        {
            if (!string.IsNullOrEmpty(this.GetWizardState().GetNotes()))
            {
                this.ctlReview.AddTextPairRow(LocalizeText(nameof(Strings.Purchase_ReviewSubmitVendorNote)), this.GetWizardState().GetNotes());
            }
        }
    }

    /// <summary>
    /// Fills the request in the same way CreateReview fills its rows. Email, order line, payment
    /// type, purchase order and offer are always set. CustomerDetails is added only when terms are
    /// accepted, and Intent only for desktop pro orders.
    /// </summary>
    private async Task<PlaceOrderResult> PlaceOrder()
    {
        var request = new PlaceOrderRequest
        {
            Email = this.GetWizardState().GetEmailAddress(),
            OrderLine = new OrderLine(this.GetWizardState().GetProduct(), LicenseManager.GetSignature()),
            PaymentType = this.GetWizardState().GetPaymentType(),
            PurchaseOrder = this.GetWizardState().GetIsOptedIn() ? this.GetWizardState().GetCardNumber() : FSharpOption<string>.None,
            ReceivedOffer = this.GetWizardState().GetReceivedOffer(),
        };
        // The address, tax id and name are sent only under the same condition that shows them in
        // the review.
        if (this.GetWizardState().GetIsTermsAccepted())
        {
            request.CustomerDetails = new CustomerDetails
            {
                PersonFullName = this.GetWizardState().GetPersonFullName(),
                Organization = this.GetWizardState().GetOrganization(),
                TaxId = this.GetWizardState().GetTaxId(),
                CustomerAddress = new CustomerAddress
                {
                    AddressLine1 = this.GetWizardState().GetAddressLine1(),
                    AddressLine2 = this.GetWizardState().GetAddressLine2(),
                    City = this.GetWizardState().GetCity(),
                    // it should always be us, but we still send it
                    Country = this.GetWizardState().GetCountry(),
                    State = this.GetWizardState().GetState() is not null ?
                        new CustomerCountryState.StateTwoLetterISOCode(this.GetWizardState().GetState().TwoLetterCode) :
                        new CustomerCountryState.None(),
                    Zip = this.GetWizardState().GetPostalCode(),
                }
            };
        }

        // The licenses count and notes go into Intent only for desktop pro, matching the rows
        // shown in the review.
        if (this.GetWizardState().GetUsesDesktopProLicense())
        {
            request.Intent = new IntentPayload
            {
                LicensesCountText = this.GetWizardState().GetLicensesCountText(),
                Notes = this.GetWizardState().GetNotes()
            };
        }

        // The request is stored before the call, so it stays in the wizard state even if
        // PlaceOrder throws.
        this.GetWizardState().SetOrderRequest(request);
        return await MorphServicesHelper.PlaceOrder(request);
    }

    /// <summary>
    /// Pressing Enter on the focused support email link opens it like a click. Marking the event
    /// handled stops it from routing further.
    /// </summary>
    private void lnkEmail_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            ProcessLauncher.OpenWithPrefix(Strings.Common_SupportEmail, null);
            e.Handled = true;
        }
    }

    private void lnkEmail_Click(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.OpenWithPrefix(Strings.Common_SupportEmail, null);
    }

    /// <summary>
    /// Every check or uncheck of the terms box calls OnCancelled with empty arguments.
    /// </summary>
    private void chkTermsConditions_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        this.OnCancelled(EventArgs.Empty);
    }

    private void lnkTerms_Click(object sender, RoutedEventArgs e)
    {
        // The terms dialog is owned by the window that hosts this page.
        InfoDialogHelper.OpenDialog(AboutMorphHelper.TERMS_AND_CONDITIONS_URL, LocalizeText(nameof(Strings.Common_TermsConditions)), Window.GetWindow(this));
    }
}

/// <summary>
/// Shown after an order came back as SentForManualProcessing. Its content is built in code with no
/// XAML.
/// </summary>
internal class SentForManualProcessingStepControl : WizardPage
{
    public SentForManualProcessingStepControl()
    {
        var t = ControlFactory.CreateTextBlock(null, new Thickness(10), HorizontalAlignment.Stretch, VerticalAlignment.Top, true, false, false, null, null);
        // The link uses the contact URL both as its target and as its visible text.
        var lnk = new Hyperlink { NavigateUri = new Uri(Consts.ContactUsUrl) };
        lnk.Inlines.Add(Consts.ContactUsUrl);
        lnk.RequestNavigate += this.link_RequestNavigate;
        t.Inlines.Add(LocalizeText(nameof(Strings.SentForManualProcessing_AfterDescription)));
        t.Inlines.Add(lnk);
        this.Content = t;
    }

    /// <summary>
    /// RequestNavigate is not acted on by the Hyperlink itself here, so the handler passes the
    /// link's Uri to ProcessLauncher.OpenTarget.
    /// </summary>
    private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        ProcessLauncher.OpenTarget(e.Uri.ToString(), this);
    }
}
