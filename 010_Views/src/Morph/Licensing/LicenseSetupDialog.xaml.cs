/*
 * A modal WPF dialog that lets the user choose how the application is licensed: no key, a lease
 * obtained through the selected server link, or a license key file. The radio buttons and the key
 * text box hold the dialog's state, and the Mode and LicenseKeyFilePath properties read and write
 * them directly. Radio selections, key path edits, browsing and server link events all lead to
 * ShowLicenseInformation. It sets which controls are visible and awaits ShowLicenseDetailsOrError,
 * which fetches a preview license and shows the licensee and expiration, or the error text. Each
 * new preview cancels the one before it through the shared _cts source, and a second source delays
 * the progress indicator. On OK, HasChanges compares the choice with the stored configuration, and
 * only a real change replaces the current license before RefreshLicenseState updates its
 * dependents.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Engine.Licensing.Types;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;
using Morph.FSContracts.LicensingTypes;
using Morph.ServerLink;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Licensing;

/// <summary>
/// Interaction logic for LicenseSetupDialog.xaml
/// </summary>
[SuppressMessage("ReSharper", "UnusedMember.Global")]
internal partial class LicenseSetupDialog {
    /// <summary>
    /// Cancellation source for the preview in flight. Each preview replaces it, and Cancel cancels
    /// it, so an older preview is dropped once a newer one starts or the window closes.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Key path as it stood at the end of the last ShowLicenseInformation run. txtKey_LostFocus and
    /// btnBrowse_Click compare against it, ignoring case, so an unchanged path is not previewed
    /// again.
    /// </summary>
    private string _prevPath = string.Empty;
    /// <summary>
    /// Set when btnSetupLease_Click confirms a different server link, so HasChanges treats lease
    /// mode as changed even when the mode itself is the same.
    /// </summary>
    private bool _serverLinkWasChanged;

    public LicenseSetupDialog() {
        InitializeComponent();
        WpfHelpers.ReplaceTemplatesExcept<System.Windows.Controls.Button>(grid, ResourceStrings.ResolveString(548643164), Array.Empty<string>());
        lblError.AddCopyButton(null, false);
    }

    protected override void OnInitialized(EventArgs e) {
        base.OnInitialized(e);

        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.Manual;
    }

    protected override void OnClosed(EventArgs e) {
        // Cancels the pending preview and the progress delay so that work still being awaited
        // stops instead of updating the closed window.
        Cancel();

        base.OnClosed(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e) {
        // A path passed in through ShowLicenseSetupDialog takes precedence and forces key mode.
        // For example, opening with "C:\a.lic" checks rbKey whatever the configuration says; with
        // an empty path, the stored mode decides and the stored path is loaded only for key mode.
        if (!string.IsNullOrEmpty(LicenseKeyFilePath)) {
            Mode = LicenseMode2.UseKey;
        }
        else {
            Mode = Global.Configuration.LicenseMode;
            if (Mode == LicenseMode2.UseKey) {
                LicenseKeyFilePath = Global.Configuration.LicenseKeyFilePath;
            }
        }

        // Shows the current license without fetching a new one. The Checked handlers below are
        // attached afterwards, so the Mode assignments above don't reach them.
        ShowLicenseInformation(LicenseManager.LicenseInfo);
        rbNoKey.Checked += rbKey_Checked;
        rbLease.Checked += rbKey_Checked;
        rbKey.Checked += rbKey_Checked;
        // The lease preview depends on the server link connection and the selected space, so both
        // events refresh the display; window_Unloaded detaches them.
        ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);
        ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
    }

    private void window_Unloaded(object sender, RoutedEventArgs e) {
        ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
        ServerLinkManager.RemoveSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
    }

    /// <summary>
    /// Entry point for the event handlers. Because it is async void, no caller can observe its
    /// exceptions, so they are handled here. A null license makes ShowLicenseDetailsOrError fetch a
    /// fresh preview; a non-null one is displayed as it is.
    /// </summary>
    private async void ShowLicenseInformation(LicenseInfo? license = null) {
        try {
            Cancel();

            tbAccount.Text = string.Format(LocalizeText("Tab_Licensing_LicenseFor"),
                                           LicenseManager.GetDesktopAccountString());
            txtSignature.Text = LicenseManager.GetSignature();

            if (Mode == LicenseMode2.Lease) {
                // for lease
                WpfUtil.SetVisibility(true, btnSetupLease, btnRetryLease);
                WpfUtil.SetVisibility(false, txtKey, btnBrowse);
                await ShowLicenseDetailsOrError(license);
                // Runs after the preview. ShowLicenseDetailsOrError disables btnRetryLease but
                // does not re-enable it in its finally block, so this line alone enables it, and
                // only when a server link is configured.
                WpfUtil.EnableControls(ServerLinkManager.GetConnectionState() != ConnectionState.NotConfigured, btnRetryLease);
            }
            else if (Mode == LicenseMode2.UseKey) {
                // for properties file
                WpfUtil.SetVisibility(true, txtKey, btnBrowse);
                WpfUtil.SetVisibility(false, btnSetupLease, btnRetryLease);
                await ShowLicenseDetailsOrError(license);
            }
            else {
                // With no key there is nothing to preview, so every detail, error and input
                // control is hidden.
                WpfUtil.SetVisibility(false, grpLicense, lblError, txtKey, btnBrowse, btnSetupLease, btnRetryLease);
            }

            _prevPath = LicenseKeyFilePath;
        }
        catch (Exception ex) {
            Cancel();
            Global.HandleException(ex);
        }
    }

    private async Task ShowLicenseDetailsOrError(LicenseInfo? license = null) {
        try {
            Cancel();

            LicenseInfo? licenseInfo = license;

            // Only lease and key modes fetch a preview. In any other mode the caller has to pass
            // in a license.
            bool showProgress = Mode is LicenseMode2.Lease or LicenseMode2.UseKey;

            try {
                if (showProgress) {
                    // OK and the mode buttons stay disabled while the preview runs, so the user
                    // cannot commit or switch modes mid-fetch; the finally block re-enables them.
                    WpfUtil.EnableControls(false, btnOK, rbNoKey, rbLease, rbKey, btnRetryLease);
                    if (licenseInfo == null) {
                        _cts = new();
                        ShowProgressIndicator();
                        LicenseConfiguration license_temp;
                        // A lease preview needs no path; a key preview uses the trimmed text from
                        // txtKey.
                        if (Mode == LicenseMode2.Lease) {
                            license_temp = LicenseManager.CreateConfiguration(Mode, null);
                        }
                        else {
                            license_temp = LicenseManager.CreateConfiguration(Mode, LicenseKeyFilePath);
                        }

                        licenseInfo = await LicenseInfo.PreviewLicenseInfoAsync(license_temp, _cts.Token);
                        HideProgressIndicator();

                        // A cancelled preview returns here without writing to the license or error
                        // display. The finally block still re-enables the controls and hides the
                        // progress indicator.
                        if (_cts.Token.IsCancellationRequested) {
                            return;
                        }
                    }
                }

                if (licenseInfo!.IsError()) {
                    WpfUtil.SetVisibility(false, grpLicense);
                    WpfUtil.SetVisibility(true, lblError);
                    Error? error = licenseInfo.GetError();
                    if (error != null) {
                        // Only the two license error types carry details. They are appended on a
                        // new line, so "Invalid key" with the details "Signature mismatch" shows
                        // as two lines.
                        string? details = string.Empty;
                        if (error is LicenseKeyError licKEy) {
                            details = licKEy.Details;
                        }
                        else if (error is LicenseValidationError licValid) {
                            details = licValid.Details;
                        }

                        string messageText = error.Message;
                        if (!string.IsNullOrEmpty(details)) {
                            messageText += Environment.NewLine + details;
                        }

                        lblError.Text = messageText;
                    }
                }
                else {
                    WpfUtil.SetVisibility(true, grpLicense);
                    WpfUtil.SetVisibility(false, lblError);

                    // A license without an error is expected to carry customer info. A missing
                    // expiration date leaves the field blank.
                    CustomerInfo customerInfo = licenseInfo.GetCustomerInfo()!;
                    tbLicensee.Text = customerInfo.Name;
                    DateTime? expirationDate = licenseInfo.GetExpirationDate();
                    tbExpiration.Text = expirationDate?.ToShortDateString() ?? string.Empty;
                }
            }
            catch (OperationCanceledException ex1) {
            }
            finally {
                if (showProgress) {
                    WpfUtil.EnableControls(true, btnOK, rbNoKey, rbLease, rbKey);
                    HideProgressIndicator();
                }
            }
        }
        catch (Exception ex) {
            Cancel();
            Global.HandleException(ex);
        }
    }

    private async Task<LicenseInfo?> TryRefreshLicense() {
        // Only lease mode refreshes here. The method returns null outside lease mode, after
        // cancellation or after an exception. A license with an error is still returned, so
        // btnOK_Click goes on to apply the lease in that case.
        if (Mode != LicenseMode2.Lease)
            return null;

        LicenseInfo? license = null;
        try {
            Cancel();

            _cts = new();
            ShowProgressIndicator();
            LicenseConfiguration temp = LicenseManager.CreateConfiguration(Mode, null);
            license = await LicenseInfo.PreviewLicenseInfoAsync(temp, _cts.Token);
            HideProgressIndicator();

            if (_cts.Token.IsCancellationRequested) {
                return null;
            }

            if (license.IsError()) {
                MessageDialogs.ShowError(string.Format(LocalizeText("Tab_Licensing_LicenseError"),
                                                       license.GetErrorMessage()), this);
                // After the error message, the panel is previewed again from scratch and shows the
                // error inline.
                ShowLicenseInformation(null);
            }
            else {
                ShowLicenseInformation(license);
            }

            return license;
        }
        catch (OperationCanceledException ) {
            // No additional handling
        }
        catch (Exception ex) {
            // The progress indicator is hidden here as well, because the exception skipped the
            // hide call after the await.
            HideProgressIndicator();
            Global.HandleException(ex);
        }
        return null;
    }

    private void serverLinkManager_StatusChanged(object sender, EventArgs e) {
        ShowLicenseInformation();
    }

    private void serverLinkManager_SelectedSpaceNameChanged(object sender, EventArgs e) {
        ShowLicenseInformation();
    }

    private void btnCopyAccount_Click(object sender, RoutedEventArgs e) {
        ClipboardHelper.Copy(LicenseManager.GetDesktopAccountString(), this);
        MessageDialogs.ShowInformation(LocalizeText("Tab_Licensing_AccountSucessfullyCopied"), this);
    }

    private void btnCopySignature_Click(object sender, RoutedEventArgs e) {
        ClipboardHelper.Copy(txtSignature.Text, this);
        MessageDialogs.ShowInformation(LocalizeText("Tab_Licensing_SignatureSucessfullyCopied"), this);
    }

    private void rbNoKey_Checked(object sender, RoutedEventArgs e) {
        ShowLicenseInformation();
    }

    private void rbKey_Checked(object sender, RoutedEventArgs e) {
        ShowLicenseInformation();
    }

    private void txtKey_LostFocus(object sender, RoutedEventArgs e) {
        // Re-previews only when the trimmed path differs from the last previewed one, ignoring
        // case; "C:\A.lic" and "c:\a.lic" count as the same.
        if (!StringUtil.AreStringsEqualCaseInsensitive(LicenseKeyFilePath, _prevPath)) {
            ShowLicenseInformation();
        }
    }

    private async void btnSetupLease_Click(object sender, RoutedEventArgs e) {
        // A copy of the selected link is taken before configuring, so it can be compared with the
        // selection afterwards. The license is refreshed only if the configuration was confirmed
        // and the link differs.
        Morph.CSContracts.ServerLink.ServerLink? serverLink = ServerLinkManager.GetSelectedServerLink()?.Clone();
        if (await Morph.ServerLink.ServerLinkPanel.ConfigureServerLink(false, this) &&
            !Equals(ServerLinkManager.GetSelectedServerLink(), serverLink)) {
            _serverLinkWasChanged = true;
            await TryRefreshLicense();
        }
    }

    private async void btnRetryLease_Click(object sender, RoutedEventArgs e) {
        try {
            await TryRefreshLicense();
        }
        catch (Exception ex) {
            Global.HandleException(ex);
        }
    }

    private void btnBrowse_Click(object sender, RoutedEventArgs e) {
        string licenseKeyFilePath = FileDialogService.ShowOpenFile(LocalizeText("Tab_Licensing_SelectLicenseFile"),
                                                                   ResourceStrings.ResolveString(548531848), ResourceStrings.ResolveString(548531386), null,
                                                                   true, this);
        // An empty result means the file dialog was cancelled, and the current path is kept.
        if (!string.IsNullOrEmpty(licenseKeyFilePath)) {
            LicenseKeyFilePath = licenseKeyFilePath;
            if (!StringUtil.AreStringsEqualCaseInsensitive(LicenseKeyFilePath, _prevPath)) {
                ShowLicenseInformation();
            }
        }
    }

    private async void btnOK_Click(object sender, RoutedEventArgs e) {
        try {
            // With no changes, OK only re-reads the current license and refreshes its dependents
            // before closing.
            if (!HasChanges()) {
                await LicenseManager.RefreshLicenseInfo();
                RefreshLicenseState();
            }
            else {
                if (Mode is LicenseMode2.UseKey) {
                    // Invalid key input returns without closing the dialog.
                    if (txtKey.ValidateInput(LocalizeText("Tab_Licensing_SpecifyLicenseFile"), false, null, false)) {
                        // This comparison ignores case while HasChanges does not. If only the case
                        // of the stored path changed, HasChanges reports a change, this test
                        // fails, and the dialog closes without applying anything.
                        if (!StringUtil.AreStringsEqualCaseInsensitive(LicenseKeyFilePath, Global.Configuration.LicenseKeyFilePath)) {
                            await
                                LicenseManager.ChangeCurrentLicenseAsync(
                                    LicenseManager.CreateConfiguration(Mode, LicenseKeyFilePath));
                            RefreshLicenseState();
                            if (LicenseManager.LicenseInfo.IsError()) {
                                MessageDialogs.ShowError(string.Format(LocalizeText("Tab_Licensing_SetupLicenseError"),
                                                                       LicenseManager.LicenseInfo.GetErrorMessage()), this);
                            }
                            else {
                                MessageDialogs.ShowInformation(LocalizeText("Tab_Licensing_SetupLicenseSuccessfully"), this);
                            }
                        }
                    }
                    else {
                        return;
                    }
                }
                else if (Mode == LicenseMode2.Lease) {
                    // The lease is applied only when TryRefreshLicense returns a license, which
                    // includes one that carries an error.
                    LicenseInfo? license = await TryRefreshLicense();
                    if (license != null) {
                        await
                            LicenseManager.ChangeCurrentLicenseAsync(LicenseManager.CreateConfiguration(Mode, null));
                        RefreshLicenseState();
                    }
                }
                else if (Mode == LicenseMode2.NoKey) {
                    // Read before the switch, so the user is warned only when a key file was
                    // configured before.
                    bool wasKeyFilePath = !string.IsNullOrEmpty(Global.Configuration.LicenseKeyFilePath);
                    await
                        LicenseManager.ChangeCurrentLicenseAsync(LicenseConfiguration.NoLicense);
                    RefreshLicenseState();
                    if (wasKeyFilePath) {
                        MessageDialogs.ShowError(LocalizeText("Tab_Licensing_ExpensiveFormulasApplied"), this);
                    }
                }
            }

            // Reached on every path except invalid key input and exceptions.
            Close();
        }
        catch (Exception ex) {
            Global.HandleException(ex);
        }
    }

    private bool HasChanges() {
        // A change is a different mode; or key mode with a different path, compared
        // case-sensitively; or lease mode after the server link was changed.
        bool hasChanges =
            Mode != Global.Configuration.LicenseMode;
        if (!hasChanges) {
            hasChanges = Mode == LicenseMode2.UseKey && LicenseKeyFilePath != Global.Configuration.LicenseKeyFilePath;
        }
        if (!hasChanges) {
            hasChanges = Mode == LicenseMode2.Lease && _serverLinkWasChanged;
        }
        return hasChanges;
    }

    internal static void RefreshLicenseState() {
        // Static so that code outside the dialog can also make the workflow control and the
        // launcher reload the license information.
        Global.WorkflowAppControl.RefreshLicenseInfo();
        LauncherClient.ReloadLicenseInformation();
    }

    private LicenseMode2 Mode {
        get {
            // The radio buttons are the only storage for the mode. When neither of the first two
            // is checked, the result is key mode. IsChecked is dereferenced without a null check.
            if (rbNoKey.IsChecked!.Value) {
                return LicenseMode2.NoKey;
            }
            if (rbLease.IsChecked!.Value) {
                return LicenseMode2.Lease;
            }
            return LicenseMode2.UseKey;
        }
        set {
            // Any value other than NoKey or Lease checks rbKey.
            if (value == LicenseMode2.NoKey) {
                rbNoKey.IsChecked = true;
            }
            else if (value == LicenseMode2.Lease) {
                rbLease.IsChecked = true;
            }
            else {
                rbKey.IsChecked = true;
            }
        }
    }

    private string LicenseKeyFilePath {
        // The getter trims the text but the setter stores it untrimmed, so comparisons always see
        // the trimmed path.
        get => txtKey.Text.Trim();
        set => txtKey.Text = value;
    }

    private void Cancel() {
        // Both sources may still be null before the first preview, hence the null-conditional
        // calls.
        _cts?.Cancel();
        _ctsProgress?.Cancel();
    }

    private CancellationTokenSource? _ctsProgress;
    /// <summary>
    /// The indicator appears only if HideProgressIndicator has not cancelled the 50 ms delay first,
    /// so fast previews never flash it. While it is shown, the license group and the error text are
    /// hidden.
    /// </summary>
    private async void ShowProgressIndicator() {
        try {
            _ctsProgress = new();
            await Task.Delay(50, _ctsProgress.Token);
            if (!_ctsProgress.Token.IsCancellationRequested) {
                WpfUtil.SetVisibility(true, ctlProgress);
                WpfUtil.SetVisibility(false, grpLicense, lblError);
            }
        }
        catch (OperationCanceledException) {
            // No additional handling
        }
        catch (Exception ex) {
            // No additional handling
        }
    }
    private void HideProgressIndicator() {
        // Cancels the most recent delay so that a pending ShowProgressIndicator does not display
        // the indicator after the work has finished.
        _ctsProgress?.Cancel();
        WpfUtil.SetVisibility(false, ctlProgress);
    }

    public static void ShowLicenseSetupDialog(Window? owner = null) {
        // An empty path lets window_Loaded choose the mode from the stored configuration.
        ShowLicenseSetupDialog(string.Empty, owner);
    }

    public static void ShowLicenseSetupDialog(string licenseKeyFilePath, Window? owner = null) {
        new LicenseSetupDialog {LicenseKeyFilePath = licenseKeyFilePath, Owner = owner}.ShowDialog();
    }
}
