namespace Views
{
    #pragma warning disable 1591

    internal sealed class TextSeparatorDialog : 
            DialogWindowBase, 
            System.Windows.Markup.IComponentConnector
    {
        
        
        internal ToggleCheckBox hasHeaderCheckBox;
        
        internal Morph.Controls.EnumComboBox TextSeparatorComboBox;
        
        internal Morph.Controls.EnumComboBox decimalSeparatorComboBox;
        
        internal Morph.Controls.EnumComboBox thousandSeparatorComboBox;
        
        internal RadioButtonGroup pasteModeGroup;
        
        internal IconLabel pasteButtonLabel;
        
        private bool _contentLoaded;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public TextSeparatorDialog(Morph.CSContracts.DecimalSeparator decimalSeparator = Morph.CSContracts.DecimalSeparator.Comma)
        {
            this.InitializeComponent();
            this.TextSeparatorComboBox.Initialize<Morph.CSContracts.TextSeparatorType>(Morph.CSContracts.TextSeparatorType.Tab, new Morph.CSContracts.TextSeparatorType[] {
                        Morph.CSContracts.TextSeparatorType.Semicolon,
                        Morph.CSContracts.TextSeparatorType.Comma,
                        Morph.CSContracts.TextSeparatorType.Space,
                        Morph.CSContracts.TextSeparatorType.LessGreater,
                        Morph.CSContracts.TextSeparatorType.CurlyBracket,
                        Morph.CSContracts.TextSeparatorType.CustomCharacter,
                        Morph.CSContracts.TextSeparatorType.CustomText});

            this.decimalSeparatorComboBox.Initialize<Morph.CSContracts.DecimalSeparator>(decimalSeparator);

            this.thousandSeparatorComboBox.Initialize<Morph.CSContracts.ThousandSeparator>(Morph.CSContracts.ThousandSeparator.None);

            Morph.Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged += this.OnClipboardChanged;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            Morph.Wpf.Common.Services.ClipboardMonitor.Instance.ClipboardChanged -= this.OnClipboardChanged;
            base.OnClosed(e);
        }

        private void OnClipboardChanged(object sender, System.EventArgs e)
        {
            this.UpdatePasteEnabled();
        }

        private void dje_zXTEN6W2RVF4Z3XZ_ejd(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((!(ValidationHelper.ValidateSeparators(this.GetDecimalSeparator(), this.GetThousandSeparator(), this.decimalSeparatorComboBox))))
            {
                return;
            }
            this.DialogResult = true;
        }

        private void UpdatePasteEnabled()
        {
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(Morph.Wpf.Common.Utils.WpfUtil.ClipboardContainsText(), new System.Windows.UIElement[] {
                        this.pasteButtonLabel});
        }

        private Morph.CSContracts.TextSeparatorType GetTextSeparator()
        {
            return this.TextSeparatorComboBox.SelectedEnumValue<Morph.CSContracts.TextSeparatorType>();
        }

        public Morph.CSContracts.DecimalSeparator GetDecimalSeparator()
        {
            return this.decimalSeparatorComboBox.SelectedEnumValue<Morph.CSContracts.DecimalSeparator>();
        }

        private Morph.CSContracts.ThousandSeparator GetThousandSeparator()
        {
            return this.thousandSeparatorComboBox.SelectedEnumValue<Morph.CSContracts.ThousandSeparator>();
        }

        public bool GetHasHeader()
        {
            return ((System.Windows.Controls.Primitives.ToggleButton)this.hasHeaderCheckBox).IsChecked.Value;
        }

        public void SetHasHeader(bool value)
        {
            ((System.Windows.Controls.Primitives.ToggleButton)this.hasHeaderCheckBox).IsChecked = new System.Nullable<bool>(value);
        }

        public bool IsAlternateModeSelected()
        {
            return (this.pasteModeGroup.SelectedIndex == 1);
        }

        public static bool ShowTextSeparatorDialog(out Morph.CSContracts.TextSeparatorType textSeparator, ref Morph.CSContracts.DecimalSeparator decimalSeparator, out Morph.CSContracts.ThousandSeparator thousandSeparator, out bool hasHeader, out bool alternateMode, System.Windows.Window owner)
        {
            textSeparator = Morph.CSContracts.TextSeparatorType.Tab;
            thousandSeparator = Morph.CSContracts.ThousandSeparator.None;
            hasHeader = false;
            alternateMode = false;
            TextSeparatorDialog dialog = new TextSeparatorDialog(decimalSeparator);
            dialog.Owner = owner;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                textSeparator = dialog.GetTextSeparator();
                decimalSeparator = dialog.GetDecimalSeparator();
                thousandSeparator = dialog.GetThousandSeparator();
                hasHeader = dialog.GetHasHeader();
                alternateMode = dialog.IsAlternateModeSelected();
                return true;
            }
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548572765), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.hasHeaderCheckBox = ((ToggleCheckBox)(target));
                return;
            case 2:
                this.TextSeparatorComboBox = ((Morph.Controls.EnumComboBox)(target));
                return;
            case 3:
                this.decimalSeparatorComboBox = ((Morph.Controls.EnumComboBox)(target));
                return;
            case 4:
                this.thousandSeparatorComboBox = ((Morph.Controls.EnumComboBox)(target));
                return;
            case 5:
                this.pasteModeGroup = ((RadioButtonGroup)(target));
                return;
            case 6:
                this.pasteButtonLabel = ((IconLabel)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }

    #pragma warning restore 1591
}
