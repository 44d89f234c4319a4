using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class LicenseStatusView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.TextBlock TitleText;
        internal System.Windows.Controls.Grid ExpiredPanel;
        internal System.Windows.Controls.Grid ActivePanel;
        internal TruncatingTextBlock OwnerBox;
        internal TruncatingTextBlock UserBox;
        internal System.Windows.Controls.TextBlock ExpiryText;
        internal HyperlinkTextBlock ExpiryWarning;
        internal System.Windows.Controls.Grid TrialPanel;
        internal System.Windows.Controls.Border HeaderBorder;
        internal TruncatingTextBlock KeyBox;
        internal System.Windows.Controls.Button ActivateButton;
        private bool _contentLoaded;

        public LicenseStatusView()
        {
            this.InitializeComponent();
        }

        public void RefreshStatus()
        {
            this.ReleaseFocus();
            this.TitleText.Text = ResourceStrings.Lookup(1419710877);
            if (LicenseService.IsExpired())
            {
                this.TitleText.Text += ResourceStrings.Lookup(1419710893);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.ExpiredPanel);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.TrialPanel);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ActivePanel);
                return;
            }
            if (LicenseService.IsTrial())
            {
                this.TitleText.Text += ResourceStrings.Lookup(1419672468);
                this.KeyBox.Text = LicenseService.GetLicenseKey();
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.TrialPanel);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ExpiredPanel);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ActivePanel);
                return;
            }
            this.TitleText.Text += LicenseService.GetEditionSuffix();
            this.OwnerBox.Text = LicenseService.GetOwner().Name;
            this.UserBox.Text = System.Environment.UserDomainName + ResourceStrings.Lookup(1419678360) +
                            System.Environment.UserName;
            DateTime? validUntil = LicenseService.GetValidUntil();
            int daysLeft = validUntil != null ? (int)(
                validUntil.GetValueOrDefault().Date - DateTime.Now.Date).TotalDays : int.MaxValue;
            if (daysLeft <= 14)
            {
                if (daysLeft > 0)
                {
                    this.ExpiryText.Text = ResourceStrings.Lookup(1419711042) +
                        Morph.CSContracts.Util.ContractsUtil.QuantityString(daysLeft, ResourceStrings.Lookup(1419732254)
                            );
                }
                else
                {
                    this.ExpiryText.Text = ResourceStrings.Lookup(1419711056);
                }
                if (daysLeft <= 7)
                {
                    this.ExpiryText.Foreground = (Brush)this.FindResource(ResourceStrings.Lookup(1419671708));
                    this.ExpiryText.Background = (Brush)this.FindResource(ResourceStrings.Lookup(1419711076));
                }
                else
                {
                    this.ExpiryText.Foreground = (Brush)this.FindResource(ResourceStrings.Lookup(1419710990));
                    this.ExpiryText.Background = (Brush)Brushes.Transparent;
                }
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.ExpiryWarning);
            }
            else
            {
                this.ExpiryText.Text = LicenseService.GetValidUntilText();
                this.ExpiryText.Foreground = (Brush)this.FindResource(ResourceStrings.Lookup(1419711020));
                this.ExpiryText.Background = (Brush)Brushes.Transparent;
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ExpiryWarning);
            }
            Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.ActivePanel);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ExpiredPanel);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.TrialPanel);
        }

        private void OnNameClick(
            object sender, System.Windows.RoutedEventArgs e)
        {
            NameDialog.ShowConfirm();
        }

        private void OnAccountClick(
            object sender, System.Windows.RoutedEventArgs e)
        {
            AppServices.OpenAccount(false);
        }

        private void OnLicenseClick(
            object sender, System.Windows.RoutedEventArgs e)
        {
            LicenseDialog.ShowModal(null);
        }

        private void OnDeactivateClick(
            object sender, System.Windows.RoutedEventArgs e)
        {
            if (MessageService.Confirm(ResourceStrings.Lookup(1419711180)
                , null))
            {
                LicenseService.Deactivate();
                this.RefreshStatus();
            }
        }

        private void ReleaseFocus()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Input.Keyboard.ClearFocus();
                System.Windows.Input.FocusManager.SetFocusedElement(this, null);
            }));
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Lookup(1419711110), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.TitleText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 2:
                    this.ExpiredPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.ActivePanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 4:
                    this.OwnerBox = ((TruncatingTextBlock)(target));
                    return;
                case 5:
                    this.UserBox = ((TruncatingTextBlock)(target));
                    return;
                case 6:
                    this.ExpiryText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 7:
                    this.ExpiryWarning = ((HyperlinkTextBlock)(target));
                    return;
                case 8:
                    this.TrialPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 9:
                    this.HeaderBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 10:
                    this.KeyBox = ((TruncatingTextBlock)(target));
                    return;
                case 11:
                    this.ActivateButton = ((System.Windows.Controls.Button)(target));
                    this.ActivateButton.Click += new System.Windows.RoutedEventHandler((sender, e) =>
                        {
                            if (!LicenseService.IsTrial())
                                return;
                            ErrorListDialog.ShowError(LicenseService.Activate(), AppServices.GetDefault(), AppServices.GetContextName());
                            RefreshStatus();
                        });
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
