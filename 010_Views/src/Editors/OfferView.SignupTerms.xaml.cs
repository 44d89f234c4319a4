/*
 * Shows the final review step of an order wizard and places the order. The constructor builds the
 * manual-processing paragraph, and OnShown rebuilds the summary rows from the state returned by
 * biq(). NextAsync builds a PlaceOrderRequest from that same state, sends it through
 * OrderService.gjl and maps the result type to the next page. Three flags drive both the summary
 * and the request: ewu() adds the customer and address rows, evi() adds the remark and notes rows,
 * and evu() adds the purchase-order row.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Helpers;
using Morph.DataDrivers.BridaRen.Model;
using Properties = Morph.Properties;

namespace Editors;

internal sealed partial class OrderReviewPage : WizardPageBase
{
    public OrderReviewPage()
    {
        this.InitializeComponent();
        // The intro text, the link and the outro text are added in this order, which is the order
        // they are read in.
        this.ManualProcessingText.aafl().Add(new Run(Properties.Resources.ordercompletemanuallyintro));
        var runa = new Hyperlink(new Run(Properties.Resources.startmanualprocess));
        runa.Click += this.ManualProcessLink_Click;
        // Return is handled as well as Click, so the link also works from the keyboard.
        runa.KeyDown += this.ManualProcessLink_KeyDown;
        this.ManualProcessingText.aafl().Add(runa);
        this.ManualProcessingText.aafl().Add(new Run(Properties.Resources.ordercompletemanuallyoutro));
    }

    /// <summary>
    /// This check and the two below always return true, so this page never blocks progress with its
    /// own validation.
    /// </summary>
    public override bool IsStepComplete()
    {
        return true;
    }

    public override bool CanProceed()
    {
        return true;
    }

    public override bool IsValid()
    {
        return true;
    }

    public override string GetHintText()
    {
        return Properties.Resources.licenseandordersummaryhint;
    }

    public override bool IsAgreed()
    {
        // IsChecked is a nullable bool, and Value throws if it is null, so the check box must
        // never be left in the indeterminate state.
        return this.AgreeCheckBox.IsChecked.Value;
    }

    public override void OnShown()
    {
        this.FillSummary();
        // The manual-processing paragraph is shown only when ewu() is false, the case where no
        // customer details are collected.
        Morph.CSContracts.Util.WpfUtil.SetVisibility(!this.biq().ewu(), this.ManualProcessingText);
    }

    public override async Task<WizardPageBase> NextAsync()
    {
        try
        {
            var result = await PlaceOrderAsync();
            // The result is handed to exb before the next page is chosen.
            this.biq().exb(result);
            if (result is PlaceOrderResult.SentForManualProcessing)
            {
                return new ManualProcessingResult();
            }
            if (result is PlaceOrderResult.EmailVerificationRequired)
            {
                return new EmailVerificationResult();
            }
            if (result is PlaceOrderResult.PlacedAutomaticaly)
            {
                return new OrderPlacedResult();
            }
            // A result of any other type yields null.
            return null;
        }
        catch (Exception ex2)
        {
            // Any exception thrown while building or sending the request becomes a failure page
            // that carries its message, so callers never see the exception itself.
            return new FailedOrderResult(ex2.Message);
        }
    }

    private void FillSummary()
    {
        // This runs on every show, before any row is added. Rows appear in the order of the calls
        // below, so moving a call moves its row in the summary.
        this.SummaryPanel.sda();
        this.SummaryPanel.sdb(Properties.Resources.summaryproductrow);
        if (this.biq().evq() != null)
        {
            this.SummaryPanel.sdc(Properties.Resources.summarylicensesrow, OfferProductUIHelper.GetOrderReviewUILicenseText(this.biq().evq()));
        }
        // When evi() is true, the licence remarks replace the licence-person row and the invoice
        // note.
        if (this.biq().evi())
        {
            this.SummaryPanel.sdc(Properties.Resources.summarylicenseremarks, this.biq().evm());
        }
        else
        {
            this.SummaryPanel.sdc(Properties.Resources.summarylicenseperson, LicensingUtil.GetUserLogonName());
            this.SummaryPanel.sdd(Properties.Resources.invoicewillbesentto);
        }
        this.SummaryPanel.sdc(Properties.Resources.summaryrecipientrow, this.biq().evg());
        if (this.biq().ewu())
        {
            this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredto, this.biq().ewa());
            if (!string.IsNullOrEmpty(this.biq().ewc()))
            {
                this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredtoorganization, this.biq().ewc());
            }
            // The country is read without a null check, so it must be set whenever ewu() is true.
            this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredtocountry, this.biq().ewk().Name);
            this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredtoaddressone, this.biq().ewg());
            if (!string.IsNullOrEmpty(this.biq().ewi()))
            {
                // The empty label makes the second address line read as a continuation of the
                // first.
                this.SummaryPanel.sdc(string.Empty, this.biq().ewi());
            }
            this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredtocity, this.biq().ewq());
            if (!string.IsNullOrEmpty(this.biq().ews()))
            {
                this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredtozip, this.biq().ews());
            }
            if (this.biq().ewm() != null)
            {
                // The label comes from ewo() rather than from a resource.
                this.SummaryPanel.sdc(this.biq().ewo(), this.biq().ewm().Name);
            }
            if (!string.IsNullOrEmpty(this.biq().ewe()))
            {
                this.SummaryPanel.sdc(Properties.Resources.summaryorderregisteredtotaxid, this.biq().ewe());
            }
        }
        if (this.biq().evu())
        {
            this.SummaryPanel.sdc(Properties.Resources.summarypurchaseorderrow, this.biq().evw());
        }
        this.SummaryPanel.sdc(Properties.Resources.summarypaymentrow, this.biq().evs().ToString());
        if (this.biq().evi() && !string.IsNullOrEmpty(this.biq().evy()))
        {
            this.SummaryPanel.sdc(Properties.Resources.summaryremarksrow, this.biq().evy());
        }
    }

    private async Task<PlaceOrderResult> PlaceOrderAsync()
    {
        // Optional fields use FSharpOption. The casts wrap a present value, and None marks a field
        // as absent.
        PlaceOrderRequest t = new()
        {
            Email = biq().evg(),
            OrderLine = new OrderLine(biq().exc(), OrderContext.ebk()),
            PaymentType = biq().evs(),
            PurchaseOrder = biq().evu()
                ? (FSharpOption<string>) biq().evw()
                : FSharpOption<string>.None,
            ReceivedOffer = (FSharpOption<ReceivedOffer>) biq().eww(),
        };

        if (biq().ewu())
        {
            CustomerDetails customerDetails = new()
            {
                PersonFullName = biq().ewa(),
                Organization = biq().ewc(),
                TaxId = biq().ewe()
            };
            CustomerAddress customerAddress = new()
            {
                AddressLine1 = biq().ewg(),
                AddressLine2 = biq().ewi(),
                City = biq().ewq(),
                Country = biq().ewk()
            };
            // With no state selected the address gets CustomerCountryState.None. Otherwise it gets
            // the state's two-letter code.
            customerAddress.State = biq().ewm() == null
                ? (CustomerCountryState) new CustomerCountryState.None()
                : new CustomerCountryState.StateTwoLetterISOCode(biq().ewm()
                    .TwoLetterCode);
            customerAddress.Zip = biq().ews();
            customerDetails.CustomerAddress = customerAddress;
            // CustomerDetails is set only when ewu() is true, the same condition that shows those
            // rows in the summary.
            t.CustomerDetails = (FSharpOption<CustomerDetails>) customerDetails;
        }

        if (biq().evi())
        {
            // The intent payload is filled from the same evm() and evy() values that the summary
            // shows as licence remarks and remarks.
            t.Intent = (FSharpOption<IntentPayload>) new IntentPayload
            {
                LicensesCountText = biq().evm(),
                Notes = biq().evy()
            };
        }

        // The finished request goes to ewz before the service call.
        biq().ewz(t);
        return await OrderService.gjl(t);
    }

    private void ManualProcessLink_KeyDown(object e, KeyEventArgs s)
    {
        if (s.Key == Key.Return)
        {
            Navigator.jgn(Properties.Resources.startmanualprocess);
            // Marking the key as handled stops Return from being processed further.
            s.Handled = true;
        }
    }

    private void ManualProcessLink_Click(object e, RoutedEventArgs s)
    {
        Navigator.jgn(Properties.Resources.startmanualprocess);
    }

    private void NextButton_Click(object e, RoutedEventArgs s)
    {
        // Clicking the Next button raises the page's next event with empty arguments.
        OnNextClicked(EventArgs.Empty);
    }

    private void UrlHintsLink_Click(object e, RoutedEventArgs s)
    {
        // Window.GetWindow makes the dialog owned by the window that contains this page.
        MessageDialog.yhv(Properties.Resources.ordercompletemanuallyurlhints
                , Properties.Resources.ordercompletemanuallytitle
                , Window.GetWindow(this))
            ;
    }
}
