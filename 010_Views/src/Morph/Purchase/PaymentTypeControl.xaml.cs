using Views;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Morph.Purchase
{
    internal class PaymentTypeControl : UserControl, IComponentConnector
    {
        private PaymentType _paymentType;

        internal RadioButton rbCreditCard;

        internal RadioButton rbWireTransfer;

        internal RadioButton rbOther;

        internal ActionTextBox txtOther;

        private bool _contentLoaded;

        public PaymentType PaymentType
        {
            get => _paymentType;
            set
            {
                this._paymentType = value;
                this.ShowProperties();
            }
        }

        public PaymentTypeControl() => InitializeComponent();

        private void rb_Checked(object sender, RoutedEventArgs e) => this.SetAvailabilityOfControls();

        private void SetAvailabilityOfControls() => WpfUtil.EnableControls(this.rbOther.IsChecked.Value, this.txtOther);

        private void ShowProperties()
        {
            if (_paymentType is PaymentType.CreditCard)
            {
                this.rbCreditCard.IsChecked = true;
                return;
            }

            if (_paymentType is PaymentType.WireTransfer)
            {
                this.rbWireTransfer.IsChecked = true;
                return;
            }

            if (_paymentType is PaymentType.Other)
            {
                this.rbOther.IsChecked = true;

                this.txtOther.Text = ((PaymentType.Other)_paymentType).Value;

                return;
            }
        }

        public bool Validate() => this.rbOther.IsChecked.Value == false || this.txtOther.ValidateInput(Localizer.Localize("6VHK4U2_W029CQsW4jmtKQ"), false, null, false);

        public void Apply()
        {
            if (this.rbCreditCard.IsChecked.Value)
            {
                this._paymentType = new PaymentType.CreditCard();

                return;
            }

            if (this.rbWireTransfer.IsChecked.Value)
            {
                this._paymentType = new PaymentType.WireTransfer();

                return;
            }

            if (this.rbOther.IsChecked.Value)
            {
                this._paymentType = new PaymentType.Other(this.txtOther.Text.Trim());
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            Uri resourceLocator = new Uri("tl6CSsFXeE2aL2b9wgYGiQ", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler) => Delegate.CreateDelegate(delegateType, this, handler);

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.rbCreditCard = (RadioButton)target;
                    this.rbCreditCard.Checked += rb_Checked;
                    break;
                case 2:
                    this.rbWireTransfer = (RadioButton)target;
                    this.rbWireTransfer.Checked += rb_Checked;
                    break;
                case 3:
                    this.rbOther = (RadioButton)target;
                    this.rbOther.Checked += rb_Checked;
                    break;
                case 4:
                    this.txtOther = (ActionTextBox)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
