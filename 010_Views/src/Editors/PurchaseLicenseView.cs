/*
 * Runs an in-app license purchase for the PurchaseContext supplied by the host and reports
 * progress through three events. PurchaseStarted fires before the request, PurchaseResultReceived
 * once a result or error comes back, and PurchaseCompleted only after a returned license key was
 * installed. Failures appear as an EmptyListNotice placed in LayoutGrid, which may carry a payment
 * link, and the next purchase click removes it. SetPurchaseContext has to be called first, since a
 * click with no context does nothing.
 */
namespace Editors;

internal sealed class PurchaseLicenseView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
{
    private global::PurchaseContext purchaseContext;

    /// <summary>
    /// The notice currently shown, kept so the next click can remove it from LayoutGrid before
    /// trying again.
    /// </summary>
    private global::EmptyListNotice errorNotice;

    public event global::System.EventHandler PurchaseStarted;

    internal global::System.Windows.Controls.Grid LayoutGrid;

    private bool contentLoaded;

    public PurchaseLicenseView()
    {
        InitializeComponent();
    }

    public global::PurchaseContext GetPurchaseContext()
    {
        return purchaseContext;
    }

    public void SetPurchaseContext(global::PurchaseContext context)
    {
        // No validation; a null context turns the purchase click into a no-op.
        purchaseContext = context;
    }

    protected void RaisePurchaseStarted(global::System.EventArgs e)
    {
        PurchaseStarted?.Invoke(this, e);
    }

    private async void OnPurchaseClick(object sender, global::System.Windows.RoutedEventArgs e)
    {
        if (GetPurchaseContext() == null)
        {
            return;
        }

        try
        {
            // The wait cursor applies to the whole application and is reset in the finally block
            // on every path.
            global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Wait;
            if (errorNotice != null)
            {
                LayoutGrid.Children.Remove(errorNotice);
                errorNotice = null;
            }

            RaisePurchaseStarted(global::System.EventArgs.Empty);
            // The awaited result is matched by type: only a LicenseContent result counts as
            // success.
            var obj = await global::OfferService.bjg(GetPurchaseContext().giw());
            RaisePurchaseResultReceived(global::System.EventArgs.Empty);
            switch (obj)
            {
                case global::Morph.DataDrivers.BridaRen.Model.PurchasedLicenseResult.LicenseContent licenseContent:
                    await global::Morph.Licensing.LicenseManager.InstallLicenseKeyAsync(licenseContent.Value);
                    // License info and ConnectorRegistry.fgr() run before PurchaseCompleted, so
                    // its handlers see the refreshed state.
                    global::AppHost.hdw().RefreshLicenseInfo();
                    global::ConnectorRegistry.fgr();
                    RaisePurchaseCompleted(global::System.EventArgs.Empty);
                    break;
                default:
                    // Any other result type shows a localized error without a payment link.
                    ShowError(global::Morph.CSContracts.Localization.Localizer.Localize(global::StringTable.bgw(1647180933)), string.Empty);
                    break;
            }
        }
        catch (global::Morph.DataDrivers.BridaRen.InAppPurchaseInvoiceNotPaidApiException ex)
        {
            // Not-paid invoices are caught first so that the payment link, when present, can be
            // offered in the notice.
            RaisePurchaseResultReceived(global::System.EventArgs.Empty);
            // PaymentUrl is an F# option; the static IsSome is used because None is null at
            // runtime, so an instance call on it would throw.
            if (global::Microsoft.FSharp.Core.FSharpOption<string>.get_IsSome(ex.PaymentUrl))
            {
                ShowError(ex.Message, ex.PaymentUrl.Value);
            }
            else
            {
                ShowError(ex.Message, string.Empty);
            }
        }
        catch (global::Morph.DataDrivers.BridaRen.InAppPurchaseApiException ex2)
        {
            RaisePurchaseResultReceived(global::System.EventArgs.Empty);
            ShowError(ex2.Message, string.Empty);
        }
        catch (global::System.Exception ex3)
        {
            // Also reached when installing the key or refreshing after success throws, in which
            // case PurchaseResultReceived is raised a second time.
            RaisePurchaseResultReceived(global::System.EventArgs.Empty);
            // The exception message is inserted into a localized format string.
            ShowError(string.Format(global::Morph.CSContracts.Localization.Localizer.Localize(global::StringTable.bgw(1647181029)), ex3.Message), string.Empty);
        }
        finally
        {
            global::System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }

    private void ShowError(string message, string paymentUrl)
    {
        // Local copy captured by the click delegate below.
        var url = paymentUrl;
        errorNotice = new global::EmptyListNotice
        {
            Text = message,
            Margin = new global::System.Windows.Thickness(10.0, 0.0, 10.0, 0.0)
        };
        errorNotice.vxu();
        // The link action is added only for a non-empty URL; clicking it opens the URL through
        // BrowserLauncher.ctj.
        if (!string.IsNullOrEmpty(url))
        {
            errorNotice.vxr(global::Morph.CSContracts.Localization.Localizer.Localize(global::StringTable.bgw(1647181145)), 90.0, global::System.Windows.HorizontalAlignment.Left, delegate
            {
                global::BrowserLauncher.ctj(url, null);
            });
        }

        // The notice was stored in errorNotice before this call, which lets OnPurchaseClick remove
        // it on the next attempt.
        global::Morph.CSContracts.Util.WpfUtil.AddToGrid(errorNotice, LayoutGrid, 0, 2, 1, 1);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (!contentLoaded)
        {
            contentLoaded = true;
            var resourceLocator = new global::System.Uri(global::StringTable.bgw(1647181160), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocator);
        }
    }

    public event global::System.EventHandler PurchaseResultReceived;

    protected void RaisePurchaseResultReceived(global::System.EventArgs e)
    {
        PurchaseResultReceived?.Invoke(this, e);
    }

    public event global::System.EventHandler PurchaseCompleted;

    protected void RaisePurchaseCompleted(global::System.EventArgs e)
    {
        PurchaseCompleted?.Invoke(this, e);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        // Id 1 binds LayoutGrid and id 2 attaches OnPurchaseClick to the button's Click; any other
        // id marks the content as loaded.
        switch (connectionId)
        {
            case 1:
                LayoutGrid = (global::System.Windows.Controls.Grid)target;
                break;
            case 2:
                ((global::System.Windows.Controls.Button)target).Click += OnPurchaseClick;
                break;
            default:
                contentLoaded = true;
                break;
        }
    }
}
