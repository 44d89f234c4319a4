using Views;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Util;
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
    internal class FallbackEmailControl : UserControl, IComponentConnector
    {
        internal Grid grid;

        internal ActionTextBox txtEmail;

        internal IconLabel btnCopyEmail;

        internal ActionTextBox txtSubject;

        internal IconLabel btnCopySubject;

        internal TextBox txtMessage;

        internal IconLabel btnCopyMessage;

        private bool _contentLoaded;

        private string Email
        {
            get => txtEmail.Text.Trim();
            set => txtEmail.Text = value;
        }

        private string Subject
        {
            get => txtSubject.Text.Trim();
            set => txtSubject.Text = value;
        }

        private string Message
        {
            get => txtMessage.Text.Trim();
            set => txtMessage.Text = value;
        }

        public FallbackEmailControl()
        {
            InitializeComponent();

            WpfHelpers.ReplaceTemplatesExcept<IconLabel>(grid, ResourceStrings.ResolveString(548643164), Array.Empty<string>());

            SetAvailabilityOfControls();
        }

        public void SetModel(FallbackEmailModel model)
        {
            Email = model.RecipientEmail;
            Subject = model.Subject;
            Message = model.TextMessage;
        }

        public void SetDefaultProperties(string email)
        {
            Email = "mmByGa8k0U-BoX3_upAsFA";
            Subject = Localizer.Localize("Z9zV8Gfk40CrIrxzE_7iYA");
            Message = string.Format(Localizer.Localize("joaPSzwZRkKS2g4rF2XMbQ"), email, Morph.Licensing.LicenseManager.GetSignature());
        }

        private void txtSubject_TextChanged(object sender, TextChangedEventArgs e) => SetAvailabilityOfControls();

        private void txtMessage_TextChanged(object sender, TextChangedEventArgs e) => SetAvailabilityOfControls();

        private void btnCopyEmail_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.Email))
            {
                ClipboardHelper.Copy(Email, this);
            }
        }

        private void btnCopySubject_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.Subject))
            {
                ClipboardHelper.Copy(this.Subject, this);
            }
        }

        private void btnCopyMessage_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.Message))
            {
                ClipboardHelper.Copy(Message, this);
            }
        }

        private void SetAvailabilityOfControls()
        {
            WpfUtil.EnableControls(!string.IsNullOrWhiteSpace(this.Email), btnCopyEmail);
            WpfUtil.EnableControls(!string.IsNullOrWhiteSpace(this.Subject), btnCopySubject);
            WpfUtil.EnableControls(!string.IsNullOrWhiteSpace(this.Message), btnCopyMessage);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            Uri resourceLocator = new Uri("J7NnO1jCQaXY5qAbJ6zOjw", UriKind.Relative);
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
                    this.grid = (Grid)target;
                    break;
                case 2:
                    this.txtEmail = (ActionTextBox)target;
                    break;
                case 3:
                    this.btnCopyEmail = (IconLabel)target;
                    this.btnCopyEmail.Click += btnCopyEmail_Click;
                    break;
                case 4:
                    this.txtSubject = (ActionTextBox)target;
                    this.txtSubject.TextChanged += txtSubject_TextChanged;
                    break;
                case 5:
                    this.btnCopySubject = (IconLabel)target;
                    this.btnCopySubject.Click += btnCopySubject_Click;
                    break;
                case 6:
                    this.txtMessage = (TextBox)target;
                    this.txtMessage.TextChanged += txtMessage_TextChanged;
                    break;
                case 7:
                    this.btnCopyMessage = (IconLabel)target;
                    this.btnCopyMessage.Click += btnCopyMessage_Click;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
