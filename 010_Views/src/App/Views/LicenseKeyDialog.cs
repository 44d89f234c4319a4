using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Views
{
    internal sealed class LicenseKeyDialog : DialogWindowBase, IComponentConnector
    {
        private CancellationTokenSource fetchCancellation;

        private CancellationTokenSource progressCancellation;

        internal Grid RootGrid;

        internal TextBlock StatusText;

        internal ImageTextItem NoKeyPanel;

        internal ImageTextItem InfoPanel;

        internal TextBox LicenseTextBox;

        internal RadioButton NoKeyRadio;

        internal RadioButton LeaseRadio;

        internal ImageTextItem LeasePanel;

        internal ImageTextItem LeaseDetailPanel;

        internal RadioButton UseKeyRadio;

        internal HostBoxControl keyFileBox;

        internal ImageTextItem UseKeyPanel;

        internal GroupBox ResultGroup;

        internal TextBlock ProductNameText;

        internal TextBlock ExpiryText;

        internal DatasetTitleLabel errorPanel;

        internal ComputationUpdater progressPanel;

        internal Button ConfirmButton;

        private bool contentLoaded;

        private string lastKeyFilePath = string.Empty;

        public LicenseKeyDialog()
        {
            InitializeComponent();
            ItemHighlighter.ecj<Button>(RootGrid, StringLookup.beh(-1811156731), new string[0]);
            errorPanel.qmz();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            base.ResizeMode = ResizeMode.CanResizeWithGrip;
            base.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosed(EventArgs e)
        {
            CancelPending();
            base.OnClosed(e);
        }

        private void dje_zYW8NE5JR6GELN52_ejd(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            if (!string.IsNullOrEmpty(GetKeyFilePath()))
            {
                SetSelectedMode(LicenseMode.UseKey);
            }
            else
            {
                SetSelectedMode(AppShell.kqv().LicenseMode);
                if (GetSelectedMode() == LicenseMode.UseKey)
                {
                    SetKeyFilePath(AppShell.kqv().LicenseKeyFilePath);
                }
            }
            UpdateModeUi();
            NoKeyRadio.Checked += OnModeChecked;
            LeaseRadio.Checked += OnModeChecked;
            UseKeyRadio.Checked += OnModeChecked;
            LicenseEvents.jwa(OnLicenseChanged);
            LicenseEvents.jwc(OnLicenseStatusChanged);
        }

        private void dje_zW7GNYEM7DEVJ3LZ_ejd(object sender, RoutedEventArgs e)
        {
            LicenseEvents.jwb(OnLicenseChanged);
            LicenseEvents.jwd(OnLicenseStatusChanged);
        }

        private async void UpdateModeUi(LicenseResult result = null)
        {
            CancelPending();
            StatusText.Text = StringLookup.beh(-1811240153) + LicenseService2.iqe();
            LicenseTextBox.Text = LicenseService2.iqd();
            if (GetSelectedMode() == LicenseMode.Lease)
            {
                WpfUtil.SetVisibility(true, LeasePanel, LeaseDetailPanel);
                WpfUtil.SetVisibility(false, keyFileBox, UseKeyPanel);
                await ShowResult(result);
                WpfUtil.EnableControls(LicenseEvents.jvw() != LicenseState.AlreadyRunning, LeaseDetailPanel);
            }
            else
            {
                if (GetSelectedMode() == LicenseMode.UseKey)
                {
                    WpfUtil.SetVisibility(true, keyFileBox, UseKeyPanel);
                    WpfUtil.SetVisibility(false, LeasePanel, LeaseDetailPanel);
                    if (!string.IsNullOrEmpty(GetKeyFilePath()))
                    {
                        await ShowResult(result);
                    }
                    else
                    {
                        WpfUtil.SetVisibility(false, ResultGroup, errorPanel);
                    }
                }
                else
                {
                    WpfUtil.SetVisibility(false, ResultGroup, errorPanel, keyFileBox, UseKeyPanel, LeasePanel, LeaseDetailPanel);
                }
            }
            lastKeyFilePath = GetKeyFilePath();
        }

        private async Task ShowResult(LicenseResult result)
        {
            if (!HelperUtil.IsOneOf(GetSelectedMode(), new object[] { LicenseMode.Lease, LicenseMode.UseKey }))
            {
                return;
            }
            try
            {
                try
                {
                    CancelPending();
                    WpfUtil.EnableControls(false, ConfirmButton, NoKeyRadio, LeaseRadio, UseKeyRadio, LeaseDetailPanel);
                    if (result == null)
                    {
                        fetchCancellation = new CancellationTokenSource();
                        ShowProgressDelayed();
                        LicenseConfiguration configuration = null;
                        if (GetSelectedMode() == LicenseMode.Lease)
                        {
                            configuration = LicenseService2.iqb(GetSelectedMode(), null);
                        }
                        else
                        {
                            configuration = LicenseService2.iqb(GetSelectedMode(), GetKeyFilePath());
                        }
                        result = await LicenseResult.irv(configuration, fetchCancellation.Token);
                        HideProgress();
                        if (fetchCancellation.Token.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                    if (result.irz())
                    {
                        WpfUtil.SetVisibility(false, ResultGroup);
                        WpfUtil.SetVisibility(true, errorPanel);
                        Error error = result.isb();
                        if (error != null)
                        {
                            string details = string.Empty;
                            LicenseKeyError keyError = error as LicenseKeyError;
                            if (keyError != null)
                            {
                                details = keyError.Details;
                            }
                            else
                            {
                                LicenseValidationError validationError = error as LicenseValidationError;
                                if (validationError != null)
                                {
                                    details = validationError.Details;
                                }
                            }
                            string message = error.Message;
                            if (!string.IsNullOrEmpty(details))
                            {
                                message = message + StringLookup.beh(-1811185763) + details;
                            }
                            errorPanel.Text = message;
                        }
                    }
                    else
                    {
                        WpfUtil.SetVisibility(true, ResultGroup);
                        WpfUtil.SetVisibility(false, errorPanel);
                        CustomerInfo customer = result.isd();
                        ProductNameText.Text = customer.Name;
                        DateTime? expiry = result.isi();
                        if (expiry.HasValue)
                        {
                            ExpiryText.Text = expiry.Value.ToShortDateString();
                        }
                        else
                        {
                            ExpiryText.Text = string.Empty;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
            finally
            {
                WpfUtil.EnableControls(true, ConfirmButton, NoKeyRadio, LeaseRadio, UseKeyRadio);
                HideProgress();
            }
        }

        private async Task<LicenseResult> FetchLicense()
        {
            if (GetSelectedMode() != LicenseMode.Lease)
            {
                return null;
            }
            LicenseResult fetched;
            try
            {
                CancelPending();
                fetchCancellation = new CancellationTokenSource();
                ShowProgressDelayed();
                LicenseResult result = (fetched = await LicenseResult.irw(LicenseService2.iqb(LicenseMode.Lease), fetchCancellation.Token));
                HideProgress();
                if (fetchCancellation.Token.IsCancellationRequested)
                {
                    return null;
                }
                if (result.irz())
                {
                    ErrorReporter.jqt(StringLookup.beh(-1811240105) + result.isc(), this);
                    UpdateModeUi();
                }
                else
                {
                    UpdateModeUi(result);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                HideProgress();
                AppShell.ktc(ex);
                return null;
            }
            return fetched;
        }

        private void OnLicenseChanged(object sender, EventArgs e)
        {
            UpdateModeUi();
        }

        private void OnLicenseStatusChanged(object sender, EventArgs e)
        {
            UpdateModeUi();
        }

        private void dje_zMQADH7FGKMSBASEKHCMQR_ejd(object sender, RoutedEventArgs e)
        {
            ClipboardService.fbc(LicenseService2.iqe());
            ErrorReporter.jqs(StringLookup.beh(-1811237660), this);
        }

        private void dje_zWRQ2H5BWG9CFLTJB9XU6D_ejd(object sender, RoutedEventArgs e)
        {
            ClipboardService.fbc(LicenseTextBox.Text);
            ErrorReporter.jqs(StringLookup.beh(-1811237801), this);
        }

        private void njg(object sender, RoutedEventArgs e)
        {
            UpdateModeUi();
        }

        private void OnModeChecked(object sender, RoutedEventArgs e)
        {
            UpdateModeUi();
        }

        private void dje_zW4EZ98FMC8QETF7EZXTRV_ejd(object sender, RoutedEventArgs e)
        {
            if (!StringUtil.AreStringsEqualCaseInsensitive(GetKeyFilePath(), lastKeyFilePath))
            {
                UpdateModeUi();
            }
        }

        private async void dje_zR9AGGJ5TBXDWVDW9HAD8W_ejd(object sender, RoutedEventArgs e)
        {
            if (await AsyncLoader.absc(false, this))
            {
                await FetchLicense();
            }
        }

        private async void dje_zGB56CV3HETCAZQHRCM7MX_ejd(object sender, RoutedEventArgs e)
        {
            await FetchLicense();
        }

        private void dje_z3XWH6YQ29UZZJD2_ejd(object sender, RoutedEventArgs e)
        {
            string text = FileDialogService.ejg(StringLookup.beh(-1811237444), StringLookup.beh(-1811246635), StringLookup.beh(-1811237467), null, true, this);
            if (!string.IsNullOrEmpty(text))
            {
                SetKeyFilePath(text);
                if (!StringUtil.AreStringsEqualCaseInsensitive(GetKeyFilePath(), lastKeyFilePath))
                {
                    UpdateModeUi();
                }
            }
        }

        private async void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            if (GetSelectedMode() == LicenseMode.Lease)
            {
                LicenseResult result = await FetchLicense();
                if (result != null)
                {
                    await LicenseService2.ipw(LicenseService2.iqb(LicenseMode.Lease));
                    ResetSession();
                }
            }
            else
            {
                if (GetSelectedMode() == LicenseMode.UseKey)
                {
                    if (!keyFileBox.qaa(StringLookup.beh(-1811240076)))
                    {
                        return;
                    }
                    if (!StringUtil.AreStringsEqualCaseInsensitive(GetKeyFilePath(), AppShell.kqv().LicenseKeyFilePath))
                    {
                        await LicenseService2.ipw(LicenseService2.iqb(LicenseMode.UseKey, GetKeyFilePath()));
                        ResetSession();
                        if (LicenseService2.ipr().irz())
                        {
                            ErrorReporter.jqt(StringLookup.beh(-1811237736) + LicenseService2.ipr().isc(), this);
                        }
                        else
                        {
                            ErrorReporter.jqs(StringLookup.beh(-1811237706), this);
                        }
                    }
                }
                else
                {
                    if (GetSelectedMode() == LicenseMode.NoKey)
                    {
                        bool hadKeyFile = !string.IsNullOrEmpty(AppShell.kqv().LicenseKeyFilePath);
                        await LicenseService2.ipy();
                        ResetSession();
                        if (hadKeyFile)
                        {
                            ErrorReporter.jqt(StringLookup.beh(-1811237688), this);
                        }
                    }
                }
            }
            Close();
        }

        private LicenseMode GetSelectedMode()
        {
            if (NoKeyRadio.IsChecked.Value)
            {
                return LicenseMode.NoKey;
            }
            if (LeaseRadio.IsChecked.Value)
            {
                return LicenseMode.Lease;
            }
            return LicenseMode.UseKey;
        }

        private void SetSelectedMode(LicenseMode mode)
        {
            if (mode == LicenseMode.NoKey)
            {
                NoKeyRadio.IsChecked = true;
            }
            else
            {
                if (mode == LicenseMode.Lease)
                {
                    LeaseRadio.IsChecked = true;
                }
                else
                {
                    UseKeyRadio.IsChecked = true;
                }
            }
        }

        private string GetKeyFilePath()
        {
            return keyFileBox.Text.Trim();
        }

        private void SetKeyFilePath(string path)
        {
            keyFileBox.Text = path;
        }

        private void CancelPending()
        {
            fetchCancellation?.Cancel();
            progressCancellation?.Cancel();
        }

        private async void ShowProgressDelayed()
        {
            try
            {
                progressCancellation = new CancellationTokenSource();
                await Task.Delay(50, progressCancellation.Token);
                if (!progressCancellation.Token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, progressPanel);
                    WpfUtil.SetVisibility(false, ResultGroup, errorPanel);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void HideProgress()
        {
            progressCancellation?.Cancel();
            WpfUtil.SetVisibility(false, progressPanel);
        }

        public static void Show(Window owner)
        {
            Show(string.Empty, owner);
        }

        public static void Show(string keyFilePath, Window owner)
        {
            LicenseKeyDialog dialog = new LicenseKeyDialog();
            dialog.SetKeyFilePath(keyFilePath);
            dialog.Owner = owner;
            dialog.ShowDialog();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringLookup.beh(-1811237385), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    RootGrid = (Grid)target;
                    break;
                case 2:
                    StatusText = (TextBlock)target;
                    break;
                case 3:
                    NoKeyPanel = (ImageTextItem)target;
                    break;
                case 4:
                    InfoPanel = (ImageTextItem)target;
                    break;
                case 5:
                    LicenseTextBox = (TextBox)target;
                    break;
                case 6:
                    NoKeyRadio = (RadioButton)target;
                    break;
                case 7:
                    LeaseRadio = (RadioButton)target;
                    break;
                case 8:
                    LeasePanel = (ImageTextItem)target;
                    break;
                case 9:
                    LeaseDetailPanel = (ImageTextItem)target;
                    break;
                case 10:
                    UseKeyRadio = (RadioButton)target;
                    break;
                case 11:
                    keyFileBox = (HostBoxControl)target;
                    break;
                case 12:
                    UseKeyPanel = (ImageTextItem)target;
                    break;
                case 13:
                    ResultGroup = (GroupBox)target;
                    break;
                case 14:
                    ProductNameText = (TextBlock)target;
                    break;
                case 15:
                    ExpiryText = (TextBlock)target;
                    break;
                case 16:
                    errorPanel = (DatasetTitleLabel)target;
                    break;
                case 17:
                    progressPanel = (ComputationUpdater)target;
                    break;
                case 18:
                    ConfirmButton = (Button)target;
                    ConfirmButton.Click += OnConfirmClick;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }

        internal static void ResetSession()
        {
            AppShell.ksf().xsb();
            ApplicationRefresher.bil();
        }
    }
}
