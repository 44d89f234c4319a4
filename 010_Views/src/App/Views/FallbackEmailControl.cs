namespace App.Views
{
    internal sealed class FallbackEmailControl
        : System.Windows.Controls.UserControl,
          System.Windows.Markup.IComponentConnector
    {
        public FallbackEmailControl()
        {
            InitializeComponent();

            ControlFinder.ApplyStyle<ImageButton>(rootGrid,
                StringResources.GetString(1620328174));

            UpdateButtons();
        }

        #region Properties

        public void LoadModel(Morph.DataDrivers.BridaRen.Model.FallbackEmailModel model)
        {
            SetRecipient(model.RecipientEmail);
            SetSubject(model.Subject);
            SetMessage(model.TextMessage);
        }

        public void LoadFromMessage(string message)
        {
            SetRecipient(StringResources.GetString(1620481499));
            SetSubject(Localize(StringResources.GetString(1620481473)));
            SetMessage(string.Format(Localize(StringResources.GetString(1620481511)), message,
                Environment2.GetSystemInfo()));
        }

        #endregion

        #region Event Handlers

        private void dje_zPSZARRD4STDJMSQ_ejd(object sender,
            System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateButtons();
        }


        private void dje_zVNSN48F3Q43ME8MFPP2E3_ejd(object sender,
            System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(GetRecipient()))
            {
                ClipboardHelper.SetText(GetRecipient());
            }
        }

        private void dje_z58N7HF95GTFPAHNU7YVVZ_ejd(object sender,
            System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(GetSubject()))
            {
                ClipboardHelper.SetText(GetSubject());
            }
        }

        private void dje_zY28UHWN6B9UR7EQ7XDW5Q_ejd(object sender,
            System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(GetMessage()))
            {
                ClipboardHelper.SetText(GetMessage());
            }
        }

        #endregion

        private void UpdateButtons()
        {
            Morph.CSContracts.Util.WpfUtil.EnableControls(
                !string.IsNullOrWhiteSpace(GetRecipient()), recipientButton);
            Morph.CSContracts.Util.WpfUtil.EnableControls(
                !string.IsNullOrWhiteSpace(GetSubject()), subjectButton);
            Morph.CSContracts.Util.WpfUtil.EnableControls(
                !string.IsNullOrWhiteSpace(GetMessage()), messageButton);
        }

        #region Properties

        private string GetRecipient()
        {
            return recipientTextBox.Text.Trim();
        }

        private void SetRecipient(string value)
        {
            recipientTextBox.Text = value;
        }

        private string GetSubject()
        {
            return subjectTextBox.Text.Trim();
        }

        private void SetSubject(string value)
        {
            subjectTextBox.Text = value;
        }

        private string GetMessage()
        {
            return messageTextBox.Text.Trim();
        }

        private void SetMessage(string value)
        {
            messageTextBox.Text = value;
        }

        #endregion

        #region Helpers

        protected string Localize(string key)
        {
            return Morph.CSContracts.Localization.Localizer.Localize(
                       this, key) ?? string.Empty;
        }

        #endregion

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            System.Uri
                resourceLocater =
                    new System.Uri(
                        StringResources.GetString(1620481423),
                        System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")
        ]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"),
         System.ComponentModel.EditorBrowsable(
             System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId,
            object target)
        {
            switch (connectionId)
            {
                case 1:
                    rootGrid = (System.Windows.Controls.Grid)target;
                    break;
                case 2:
                    recipientTextBox = (EmailInputBox)target;
                    recipientTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(
                        dje_zPSZARRD4STDJMSQ_ejd);
                    break;
                case 3:
                    recipientButton = (ImageButton)target;
                    recipientButton.Click += dje_zVNSN48F3Q43ME8MFPP2E3_ejd;
                    break;
                case 4:
                    subjectTextBox = (EmailInputBox)target;
                    subjectTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(
                        dje_zPSZARRD4STDJMSQ_ejd);
                    break;
                case 5:
                    subjectButton = (ImageButton)target;
                    subjectButton.Click += dje_z58N7HF95GTFPAHNU7YVVZ_ejd;
                    break;
                case 6:
                    messageTextBox = (System.Windows.Controls.TextBox)target;
                    messageTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(
                        (sender, args) =>
                        {
                            UpdateButtons();
                        });
                    break;
                case 7:
                    messageButton = (ImageButton)target;
                    messageButton.Click += dje_zY28UHWN6B9UR7EQ7XDW5Q_ejd;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }

        #region Fields

        internal System.Windows.Controls.Grid rootGrid;

        internal EmailInputBox
            recipientTextBox;

        internal ImageButton
            recipientButton;

        internal EmailInputBox
            subjectTextBox;

        internal ImageButton
            subjectButton;

        internal System.Windows.Controls.TextBox messageTextBox;

        internal ImageButton
            messageButton;

        private bool contentLoaded;

        #endregion
    }
}
