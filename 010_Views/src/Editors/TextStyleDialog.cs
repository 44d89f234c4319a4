using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Reporting;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// TextStyleDialog
    /// </summary>
    internal sealed class TextStyleDialog : ReportObjectEditorBase, 
        System.Windows.Markup.IComponentConnector
    {
        private ReportText reportText;

        internal System.Windows.Controls.TextBox TextInput;

        internal Morph.Controls.ImageButton ApplyButton;

        internal ActionChooser AlignmentSelector;

        internal ActionChooser FontSizeSelector;

        internal ColorPicker ColorChooser;

        private bool _contentLoaded;

        public TextStyleDialog(ReportText reportText)
        {
            this.InitializeComponent();
            this.AlignmentSelector.AddOption(ResourceStrings.Get(-272482826), AppActions.GetImage(ResourceStrings.Get(-272482823)), null, null, false, Orientation.Vertical, TextAlignment.Left);
            this.AlignmentSelector.AddOption(ResourceStrings.Get(-272482922), AppActions.GetImage(ResourceStrings.Get(-272482917)), null, null, false, Orientation.Vertical, TextAlignment.Center);
            this.AlignmentSelector.AddOption(ResourceStrings.Get(-272482894), AppActions.GetImage(ResourceStrings.Get(-272482906)), null, null, false, Orientation.Vertical, TextAlignment.Right);
            this.FontSizeSelector.AddOption(ResourceStrings.Get(-272418106), AppActions.GetImage(ResourceStrings.Get(-272483236)), null, null, false, Orientation.Vertical, null);
            this.FontSizeSelector.AddOption(ResourceStrings.Get(-272418102), AppActions.GetImage(ResourceStrings.Get(-272483251)), null, null, false, Orientation.Vertical, null);
            this.FontSizeSelector.AddOption(ResourceStrings.Get(-272483201), AppActions.GetImage(ResourceStrings.Get(-272483229)), null, null, false, Orientation.Vertical, null);
            this.ColorChooser.SetColors(AppActions.GetStandardColors());
            this.ColorChooser.SetColors(AppActions.GetSettings().CustomColors.ToColorList());
            this.reportText = reportText;
        }

        public override string Title
        {
            get { return ResourceStrings.Get(-272484438); }
        }

        public override string ImageName
        {
            get { return ResourceStrings.Get(-272483310); }
        }

        public override ReportObject ReportObject
        {
            get { return this.reportText; }
        }

        public override void SaveChanges()
        {
            this.SetText(this.reportText.Text);
            this.SetFontSize(this.reportText.FontSize);
            this.SetAlignment(this.reportText.Alignment);
            this.SetColor(this.reportText.Color);
        }

        private void CommitText()
        {
            if (this.GetText() != this.reportText.Text)
            {
                this.ChangeProperty(ResourceStrings.Get(-272420316), this.reportText.Text, this.GetText());
                this.UpdateApplyButton();
            }
        }

        private void UpdateApplyButton()
        {
            this.ApplyButton.IsEnabled = this.GetText() != this.reportText.Text;
        }

        private void TextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            this.CommitText();
        }

        private void TextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateApplyButton();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            this.CommitText();
        }

        private void FontSizeSelector_ValueChanged(object sender, System.EventArgs e)
        {
            if (this.GetFontSize() != this.reportText.FontSize)
            {
                this.ChangeProperty(ResourceStrings.Get(-272483272), this.reportText.FontSize, this.GetFontSize());
            }
        }

        private void AlignmentSelector_ValueChanged(object sender, System.EventArgs e)
        {
            if (this.GetAlignment() != this.reportText.Alignment)
            {
                this.ChangeProperty(ResourceStrings.Get(-272483281), this.reportText.Alignment, this.GetAlignment());
            }
        }

        private void ColorChooser_SelectionChanged(object sender, System.EventArgs e)
        {
            if (this.GetColor() != this.reportText.Color)
            {
                this.ChangeProperty(ResourceStrings.Get(-272418139), this.reportText.Color, this.GetColor());
            }
        }

        public string GetText()
        {
            return this.TextInput.Text;
        }

        public void SetText(string text)
        {
            this.TextInput.Text = text;
        }

        public Morph.CSContracts.FontSize GetFontSize()
        {
            return (Morph.CSContracts.FontSize)this.FontSizeSelector.GetSelectedIndex();
        }

        public void SetFontSize(Morph.CSContracts.FontSize size)
        {
            this.FontSizeSelector.SelectIndex((int)size);
        }

        public System.Windows.Media.Color GetColor()
        {
            return this.ColorChooser.GetSelectedColor();
        }

        public void SetColor(System.Windows.Media.Color color)
        {
            this.ColorChooser.SetSelectedColor(color);
        }

        public TextAlignment GetAlignment()
        {
            return (TextAlignment)this.AlignmentSelector.GetSelectedValue();
        }

        public void SetAlignment(TextAlignment alignment)
        {
            this.AlignmentSelector.SelectValue(alignment);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MorphGUI;component/reportpages/reporttextuc.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TextInput = ((System.Windows.Controls.TextBox)(target));
            this.TextInput.LostFocus += new System.Windows.RoutedEventHandler(this.TextInput_LostFocus);
            this.TextInput.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextInput_TextChanged);
            return;
            case 2:
            this.ApplyButton = ((Morph.Controls.ImageButton)(target));
            this.ApplyButton.Click += new System.Windows.RoutedEventHandler(this.ApplyButton_Click);
            return;
            case 3:
            this.AlignmentSelector = ((ActionChooser)(target));
            return;
            case 4:
            this.FontSizeSelector = ((ActionChooser)(target));
            return;
            case 5:
            this.ColorChooser = ((ColorPicker)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
