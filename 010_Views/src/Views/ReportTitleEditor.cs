/*
 * Edits a report title's text, font size, alignment and color through an expression box, two image
 * pickers and a color picker. The constructor fills the pickers, and LoadFromReport copies the
 * title's values into the controls. Each change handler compares a control's value with the
 * title's and records a property value change, with the old and new values, only when they differ.
 * Text is committed on focus loss, on Return or on a combo selection, not on every keystroke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

#pragma warning disable 1591, 1573, 0169

namespace Views
{
    internal sealed partial class ReportTitleEditor : EditorBase
    {
        // Holds reference to the ReportTitle
        private readonly ReportTitle _ReportTitle;

        public ReportTitleEditor(ReportTitle reportTitle)
        {
            InitializeComponent();

            // Alignment choices carry a TextAlignment tag; GetAlignment casts the selected tag
            // back and SetAlignment selects by it, so each tag here must be a TextAlignment.
            alignmentLabel.AddImage("Left", AppServices.GetImage(Literals.L763), null, null, false, Orientation.Vertical, TextAlignment.Left);
            alignmentLabel.AddImage(Literals.L765, AppServices.GetImage(ResourceStrings.Lookup(1419715134)), null, null, false, Orientation.Vertical, TextAlignment.Center);
            alignmentLabel.AddImage(Literals.L766, AppServices.GetImage(ResourceStrings.Lookup(1419715299)), null, null, false, Orientation.Vertical, TextAlignment.Right);

            // Size choices carry no tag: GetFontSize casts the selected index to FontSize, so the
            // order here must match that enum, e.g. choosing the third entry yields (FontSize)2.
            sizeLabel.AddImage("_ControlDefault", AppServices.GetImage(Literals.L767), null, null, false, Orientation.Vertical, null);
            sizeLabel.AddImage("_ReportDefault", AppServices.GetImage(Literals.L768), null, null, false, Orientation.Vertical, null);
            sizeLabel.AddImage(Literals.L769, AppServices.GetImage(Literals.L770), null, null, false, Orientation.Vertical, null);

            colorPicker.SetStandardColors(AppServices.GetStandardColors());
            colorPicker.SetCustomColors(AppServices.GetToolOptions().CustomColors.AsStringCollection());
            _ReportTitle = reportTitle;
        }

        public override string GetTitle()
        {
            return "Report Title";
        }

        public override string GetDescription()
        {
            return Literals.L771;
        }

        public override ReportObject GetReportObject()
        {
            return this._ReportTitle;
        }

        public override void LoadFromReport()
        {
            // Passes a clone of the title's text rather than the instance the title holds.
            this.SetText(_ReportTitle.Text.Clone());
            this.SetFontSize(_ReportTitle.FontSize);
            this.SetAlignment(_ReportTitle.Alignment);
            this.SetColor(_ReportTitle.Color);
        }

        /// <summary>
        /// Commits the edited text: if it differs from the title's, records the change from the old
        /// to the new value, then reloads the box from a clone of the title's current text.
        /// </summary>
        private void OnDataFieldNoTextChanged()
        {
            TypifiedExpression t = this.GetText();
            if (!t.Equals(_ReportTitle.Text))
            {
                this.AddPropertyValueChange(Literals.L772, _ReportTitle.Text, t);
                this.SetText(_ReportTitle.Text.Clone());
            }
        }

        private void OnTextLostFocus(object sender, RoutedEventArgs e)
        {
            this.OnDataFieldNoTextChanged();
        }

        private void OnTextKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return commits the text and marks the key handled so it goes no further along the
            // routed event.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.OnDataFieldNoTextChanged();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A combo selection commits the text the same way as focus loss.
        /// </summary>
        private void OnComboBoxSelectionChanged(object sender, EventArgs e)
        {
            this.OnDataFieldNoTextChanged();
        }

        private void OnComboBox1SelectionChanged(object sender, EventArgs e)
        {
            // Equal values record nothing, so reselecting the current size adds no change.
            if (this.GetFontSize() != this._ReportTitle.FontSize)
            {
                this.AddPropertyValueChange(Literals.L773, this._ReportTitle.FontSize, this.GetFontSize());
            }
        }

        private void OnComboBox2SelectionChanged(object sender, EventArgs e)
        {
            if (this.GetAlignment() != this._ReportTitle.Alignment)
            {
                this.AddPropertyValueChange(Literals.L774, this._ReportTitle.Alignment, this.GetAlignment());
            }
        }

        private void OnControlColorColorChanged(object sender, EventArgs e)
        {
            if (this.GetColor() != this._ReportTitle.Color)
            {
                this.AddPropertyValueChange(Literals.L775, this._ReportTitle.Color, this.GetColor());
            }
        }

        private TypifiedExpression GetText()
        {
            return expressionBox.TypifiedExpression;
        }

        private void SetText(TypifiedExpression text)
        {
            expressionBox.TypifiedExpression = text;
        }

        public FontSize GetFontSize()
        {
            return (FontSize)sizeLabel.GetSelectedIndex();
        }

        public void SetFontSize(FontSize value)
        {
            sizeLabel.SetSelectedIndex((int)value);
        }

        public Color GetColor()
        {
            return this.colorPicker.GetSelectedColor();
        }

        public void SetColor(Color value)
        {
            this.colorPicker.SetSelectedColor(value);
        }

        public System.Windows.TextAlignment GetAlignment()
        {
            return (System.Windows.TextAlignment)alignmentLabel.GetSelectedTag();
        }

        public void SetAlignment(System.Windows.TextAlignment value)
        {
            alignmentLabel.SelectByTag(value);
        }
    }
}
