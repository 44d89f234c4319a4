/*
 * An editor panel for one ReportText object, covering its text, font size, alignment and colour.
 * LoadFromReport copies the object's values into the controls. Each change handler compares a
 * control's value with the object and calls ChangeProperty with a property key, the old value and
 * the new value only when they differ. Text is committed when the box loses focus rather than on
 * each keystroke, and the apply button stays enabled while the typed text differs from the
 * object's text.
 */
namespace Views {
    
    
    /// <summary>
    /// SlideFontEditControl
    /// </summary>
    internal sealed partial class ReportTextEditor : EditorBase {
        
        /// <summary>
        /// The object being edited, supplied to the constructor and returned by GetReportObject.
        /// Its values are the baseline that every handler compares against before recording a
        /// change.
        /// </summary>
        private Morph.CSContracts.Reporting.ReportText reportText;
        
        public ReportTextEditor(Morph.CSContracts.Reporting.ReportText text) {
            this.InitializeComponent();
            // Alignment options are tagged with TextAlignment values, and GetAlignment reads the
            // tag back, so these items do not need to be in enum order.
            this.alignmentOptions.AddImage(ResourceStrings.Lookup(1419715091), AppServices.GetImage(ResourceStrings.Lookup(1419715096)), default(double?), default(double?), false, System.Windows.Controls.Orientation.Vertical, System.Windows.TextAlignment.Left);
            this.alignmentOptions.AddImage(ResourceStrings.Lookup(1419715123), AppServices.GetImage(ResourceStrings.Lookup(1419715134)), default(double?), default(double?), false, System.Windows.Controls.Orientation.Vertical, System.Windows.TextAlignment.Center);
            this.alignmentOptions.AddImage(ResourceStrings.Lookup(1419715287), AppServices.GetImage(ResourceStrings.Lookup(1419715299)), default(double?), default(double?), false, System.Windows.Controls.Orientation.Vertical, System.Windows.TextAlignment.Right);
            // Font size options have no tag, and GetFontSize casts the selected index to FontSize.
            // These three items must therefore stay in the enum's member order: selecting the
            // second item gives (FontSize)1.
            this.fontSizeOptions.AddImage(ResourceStrings.Lookup(1419670308), AppServices.GetImage(ResourceStrings.Lookup(1419715317)), default(double?), default(double?), false, System.Windows.Controls.Orientation.Vertical, null);
            this.fontSizeOptions.AddImage(ResourceStrings.Lookup(1419670320), AppServices.GetImage(ResourceStrings.Lookup(1419715204)), default(double?), default(double?), false, System.Windows.Controls.Orientation.Vertical, null);
            this.fontSizeOptions.AddImage(ResourceStrings.Lookup(1419715226), AppServices.GetImage(ResourceStrings.Lookup(1419715238)), default(double?), default(double?), false, System.Windows.Controls.Orientation.Vertical, null);
            this.colorPicker.SetPalette(AppServices.GetPalette());
            this.colorPicker.SetCustomColors(AppServices.GetSettings().CustomColors.GetColors());
            this.reportText = text;
        }
        
        public override string GetDisplayName() {
            return ResourceStrings.Lookup(1419716833);
        }
        
        public override string GetResourceKey() {
            return ResourceStrings.Lookup(1419715255);
        }
        
        public override Morph.CSContracts.Reporting.ReportObject GetReportObject() {
            return this.reportText;
        }
        
        /// <summary>
        /// Pushes the object's values into the controls. Font size goes in by index and alignment
        /// by tag.
        /// </summary>
        public override void LoadFromReport() {
            this.SetText(this.reportText.Text);
            this.SetFontSize(this.reportText.FontSize);
            this.SetAlignment(this.reportText.Alignment);
            this.SetColor(this.reportText.Color);
        }
        
        private void CommitText() {
            // Skips recording a change when focus leaves without an edit.
            if ((this.GetText() != this.reportText.Text)) {
                this.ChangeProperty(ResourceStrings.Lookup(1419672343), this.reportText.Text, this.GetText());
                // Rechecks the button with the same comparison, so it follows whatever
                // reportText.Text holds after ChangeProperty returns.
                this.UpdateApplyButton();
            }
        }
        
        private void UpdateApplyButton() {
            // Uses string value comparison, so a null model text and an empty box still count as
            // different.
            this.applyButton.IsEnabled = (this.GetText() != this.reportText.Text);
        }
        
        private void OnTextBoxLostFocus(object sender, System.Windows.RoutedEventArgs e) {
            this.CommitText();
        }
        
        private void OnTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            this.UpdateApplyButton();
        }
        
        /// <summary>
        /// The same guard as CommitText, so a selection that matches the object records no change.
        /// This covers reselecting the current size.
        /// </summary>
        private void OnFontSizeChanged(object sender, System.EventArgs e) {
            if ((this.GetFontSize() != this.reportText.FontSize)) {
                this.ChangeProperty(ResourceStrings.Lookup(1419715417), this.reportText.FontSize, this.GetFontSize());
            }
        }
        
        private void OnAlignmentChanged(object sender, System.EventArgs e) {
            if ((this.GetAlignment() != this.reportText.Alignment)) {
                this.ChangeProperty(ResourceStrings.Lookup(1419715434), this.reportText.Alignment, this.GetAlignment());
            }
        }
        
        private void OnColorChanged(object sender, System.EventArgs e) {
            if ((this.GetColor() != this.reportText.Color)) {
                this.ChangeProperty(ResourceStrings.Lookup(1419670405), this.reportText.Color, this.GetColor());
            }
        }
        
        public string GetText() {
            return this.textBox.Text;
        }
        
        public void SetText(string text) {
            this.textBox.Text = text;
        }
        
        public Morph.CSContracts.FontSize GetFontSize() {
            return ((Morph.CSContracts.FontSize)(this.fontSizeOptions.GetSelectedIndex()));
        }
        
        public void SetFontSize(Morph.CSContracts.FontSize fontSize) {
            this.fontSizeOptions.SetSelectedIndex(((int)(fontSize)));
        }
        
        public System.Windows.Media.Color GetColor() {
            return this.colorPicker.GetSelectedColor();
        }
        
        public void SetColor(System.Windows.Media.Color color) {
            this.colorPicker.SetSelectedColor(color);
        }
        
        public System.Windows.TextAlignment GetAlignment() {
            // Casts the tag given to each alignment item in the constructor back to TextAlignment.
            return ((System.Windows.TextAlignment)(this.alignmentOptions.GetSelectedTag()));
        }
        
        public void SetAlignment(System.Windows.TextAlignment alignment) {
            this.alignmentOptions.SelectByTag(alignment);
        }
    }
}
