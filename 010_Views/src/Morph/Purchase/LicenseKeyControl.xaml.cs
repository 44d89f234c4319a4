using Views;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace Morph.Purchase
{
    internal class LicenseKeyControl : UserControl, IComponentConnector
    {
        internal Grid grid;

        private StyledImageTile _lblError;

        private bool _contentLoaded;

        public PurchaseState PurchaseData { get; set; }

        public event EventHandler AsyncRequestStarted;

        public event EventHandler AsyncRequestCompleted;

        public event EventHandler LicenseKeyInstalled;

        public LicenseKeyControl() => InitializeComponent();

        private async void btnInstallKey_Click(object sender, RoutedEventArgs e)
        {
            if (PurchaseData == null)
                return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (this._lblError != null)
                {
                    this.grid.Children.Remove(_lblError);
                    this._lblError = null;
                }

                this.OnAsyncRequestStarted(EventArgs.Empty);

                PurchasedLicenseResult purchasedLicenseKeyFile = await MorphServicesHelper.DownloadPurchasedLicense(PurchaseData.GetOrderResult());

                this.OnAsyncRequestCompleted(EventArgs.Empty);

                if (purchasedLicenseKeyFile is PurchasedLicenseResult.LicenseContent licenseContent)
                {
                    await Morph.Licensing.LicenseManager.InstallLicenseKeyAsync(licenseContent.Value);
                    Global.WorkflowAppControl.RefreshLicenseInfo();
                    LauncherClient.ReloadLicenseInformation();
                    this.OnLicenseKeyInstalled(EventArgs.Empty);
                }
                else
                {
                    this.AddErrorLabel(Localizer.Localize("d3DIFaHbiUSxAcDp7YuCdg"));
                }
            }
            catch (InAppPurchaseInvoiceNotPaidApiException ex)
            {
                this.OnAsyncRequestCompleted(EventArgs.Empty);

                if (FSharpOption<string>.get_IsSome(ex.PaymentUrl))
                {
                    this.AddErrorLabel(ex.Message, ex.PaymentUrl.Value);
                }
                else
                {
                    this.AddErrorLabel(ex.Message);
                }
            }
            catch (InAppPurchaseApiException ex2)
            {
                this.OnAsyncRequestCompleted(EventArgs.Empty);
                this.AddErrorLabel(ex2.Message);
            }
            catch (Exception ex3)
            {
                this.OnAsyncRequestCompleted(EventArgs.Empty);
                this.AddErrorLabel(string.Format(Localizer.Localize("M0x_3Awy9kmZGraiJBZ5_g"), ex3.Message));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void AddErrorLabel(string text, string paymentUrl = "")
        {
            _lblError = new StyledImageTile()
            {
                Text = text,
                Margin = new Thickness(10.0, 0.0, 10.0, 0.0)
            };

            _lblError.AddCopyButton(null, false);
            
            bool flag = !string.IsNullOrEmpty(paymentUrl);

            if (flag)
            {
                _lblError.AddRowButton(Localizer.Localize("xlMXBAWW5064sNGwQkI_tA"), 90.0, 5.0, HorizontalAlignment.Left, (b, d) => ProcessLauncher.StartProcess(paymentUrl, null, this));
            }

            WpfUtil.AddToGrid(_lblError, grid, 0, 2, 1, 1);
        }

        protected virtual void OnAsyncRequestStarted(EventArgs e) => AsyncRequestStarted?.Invoke(this, e);

        protected virtual void OnAsyncRequestCompleted(EventArgs e) => AsyncRequestCompleted?.Invoke(this, e);

        protected virtual void OnLicenseKeyInstalled(EventArgs e) => LicenseKeyInstalled?.Invoke(this, e);

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            Uri resourceLocator = new Uri("_5LFdd6DbUqV-DtD91t2TA", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    grid = (Grid)target;
                    break;
                case 2:
                    ((ButtonBase)target).Click += btnInstallKey_Click;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
