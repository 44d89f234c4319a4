/*
 * Edits the text, font size, alignment and color of a report title. ShowPropertiesOverride loads
 * the title's values into the controls. Each control's handler compares its value with the title's
 * and records an AddChange entry only when they differ. Text is committed on lost focus, on
 * Return, or through the editor's AcceptReturnTab event. After a commit the editor is reloaded
 * from the title's text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;

namespace App.Dialogs
{
    /// <summary>
    /// Editor for the report title.
    /// </summary>
    internal sealed partial class ReportTitleEditor : ReportObjectEditor
    {
        private readonly ReportTitle _reportTitle;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="reportTitle">the report title</param>
        public ReportTitleEditor(ReportTitle reportTitle)
        {
            this.InitializeComponent();
            // Alignment.
            this.AlignmentSelector.Add("Left", Global.GetReportImageSource("textAlignLeft.png"), null, null, false, Orientation.Vertical, TextAlignment.Left);
            // Alignment items carry their TextAlignment as the item value, and GetAlignment reads
            // that value, so their order does not matter.
            this.AlignmentSelector.Add("Center", Global.GetReportImageSource("textAlignCenter.png"), null, null, false, Orientation.Vertical, TextAlignment.Center);
            this.AlignmentSelector.Add("Right", Global.GetReportImageSource("textAlignRight.png"), null, null, false, Orientation.Vertical, TextAlignment.Right);
            // FontSize.
            this.FontSizeSelector.Add(Translate.FontSizeBig, Global.GetReportImageSource("MorphLargeStandard.png"), null, null, false, Orientation.Vertical, null);
            // Font size items carry no value; GetFontSize casts the selected index, so the order
            // Big, Normal, Small must match the numeric order of the FontSize enum.
            this.FontSizeSelector.Add(Translate.FontSizeNormal, Global.GetReportImageSource("MorphNormalStandard.png"), null, null, false, Orientation.Vertical, null);
            this.FontSizeSelector.Add(Translate.FontSizeSmall, Global.GetReportImageSource("MorphSmallStandard.png"), null, null, false, Orientation.Vertical, null);
            // Color.
            this.ColorButton.SetColors(ReportText.StandardColors);
            // The picker offers the standard report colors plus the user's custom colors from the
            // global configuration.
            this.ColorButton.SetCustomColors(Global.Configuration.CustomColors.Array);
            // Result.
            this._reportTitle = reportTitle;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public override string Title
        {
            get
            {
                return "Title Properties";
            }
        }

        /// <summary>
        /// Gets mini-help.
        /// </summary>
        public override string MiniHelp
        {
            get
            {
                return "Customize the properties of the report title.";
            }
        }

        /// <summary>
        /// Gets the edited report object.
        /// </summary>
        public override ReportObject ReportObject
        {
            get
            {
                return this._reportTitle;
            }
        }

        /// <summary>
        /// Shows properties.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            // A clone is loaded so typing in the editor does not alter the title's expression
            // before a change is recorded.
            this.SetText(this._reportTitle.Text.Clone());
            this.SetFontSize(this._reportTitle.FontSize);
            this.SetAlignment(this._reportTitle.Alignment);
            this.SetColor(this._reportTitle.Color);
        }

        private void Text_LostFocus()
        {
            // Text that equals the stored expression records nothing, so leaving the editor
            // without edits adds no change.
            if (!this.GetText().Equals(this._reportTitle.Text))
            {
                this.AddChange("text", this._reportTitle.Text, this.GetText());
                // The editor is reloaded with a fresh clone of the title's text after the change
                // is recorded, so it never holds the title's own instance.
                this.SetText(this._reportTitle.Text.Clone());
            }
        }

        private TypifiedExpression GetText()
        {
            return this.TextEditor.TypifiedExpression;
        }

        private void SetText(TypifiedExpression value)
        {
            this.TextEditor.TypifiedExpression = value;
        }

        private void TextEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Text_LostFocus();
        }

        private void TextEditor_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return commits the text like leaving the field does.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.Text_LostFocus();
                // Marking the key handled stops WPF from routing it any further.
                e.Handled = true;
            }
        }

        private void TextEditor_AcceptReturnTab(object sender, EventArgs e)
        {
            this.Text_LostFocus();
        }

        /// <summary>
        /// Gets font size.
        /// </summary>
        /// <returns>font size</returns>
        public FontSize GetFontSize()
        {
            // The selected index is cast to FontSize; for example, index 1 (the Normal item)
            // becomes the enum value 1.
            return (FontSize)this.FontSizeSelector.GetSelectedIndex();
        }

        /// <summary>
        /// Sets font size.
        /// </summary>
        /// <param name="value">value to set</param>
        public void SetFontSize(FontSize value)
        {
            // The reverse of GetFontSize: the enum's numeric value selects the item at that index.
            this.FontSizeSelector.SetSelectedIndex((int)value);
        }

        /// <summary>
        /// Records a changed font size.
        /// </summary>
        private void FontSizeSelector_SelectionChanged(object sender, EventArgs e)
        {
            // Comparing with the stored size means a selection that matches the title records
            // nothing, including one set by ShowPropertiesOverride.
            if (this.GetFontSize() != this._reportTitle.FontSize)
            {
                this.AddChange(Resources.Terms.FontSize, this._reportTitle.FontSize, this.GetFontSize());
            }
        }

        /// <summary>
        /// Gets color.
        /// </summary>
        /// <returns>color</returns>
        public Color GetColor()
        {
            return this.ColorButton.GetColor();
        }

        /// <summary>
        /// Sets color.
        /// </summary>
        /// <param name="value">value to set</param>
        public void SetColor(Color value)
        {
            this.ColorButton.SetColor(value);
        }

        /// <summary>
        /// Gets the alignment.
        /// </summary>
        /// <returns>the alignment</returns>
        public TextAlignment GetAlignment()
        {
            return (TextAlignment)this.AlignmentSelector.GetSelectedValue();
        }

        /// <summary>
        /// Sets the alignment.
        /// </summary>
        /// <param name="value">the value to set</param>
        public void SetAlignment(TextAlignment value)
        {
            this.AlignmentSelector.SetSelectedValue(value);
        }

        /// <summary>
        /// Records a changed alignment.
        /// </summary>
        private void AlignmentSelector_SelectionChanged(object sender, EventArgs e)
        {
            // As with font size, only an alignment that differs from the title's is recorded.
            if (this.GetAlignment() != this._reportTitle.Alignment)
            {
                this.AddChange("text alignment", this._reportTitle.Alignment, this.GetAlignment());
            }
        }

        /// <summary>
        /// Records a changed foreground color.
        /// </summary>
        private void ColorButton_Click(object sender, EventArgs e)
        {
            // The color is compared on every click, so a click that keeps the current color
            // records nothing.
            if (this.GetColor() != this._reportTitle.Color)
            {
                this.AddChange("color", this._reportTitle.Color, this.GetColor());
            }
        }
    }
}
