/*
 * Edits one ReportText through a text box, an alignment group, a font-size group and a color
 * picker. The constructor fills the option groups and the palette, and LoadFromReport then copies
 * the report object's current values into those widgets. Each change is passed to ejw with the
 * property name, the old report value and the new widget value. Text is applied only on the Apply
 * button or when the text box loses focus; font size, color and alignment are applied as soon as
 * their selection changes. Every apply path first compares the widget value with the report value,
 * so unchanged values are not passed on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Reporting;

namespace Views
{
    /// <summary>
    /// Interaction logic for TextBlockNumericPropertyEditor.xaml
    /// </summary>
    internal sealed partial class TextBlockNumericPropertyEditor : ReportEditorBase
    {
        private ReportText m_reportText;


        public TextBlockNumericPropertyEditor(ReportText reportText)
        {
            InitializeComponent();

            // Each alignment option carries its TextAlignment value as the last argument; the
            // font-size options carry null there.
            AlignmentGroup.qge("Left", AppContext.amt("FontAlignmentLeft"), null, null, false, Orientation.Vertical, TextAlignment.Left);
            AlignmentGroup.qge("Center", AppContext.amt("FontAlignmentCenter"), null, null, false, Orientation.Vertical, TextAlignment.Center);
            AlignmentGroup.qge("Right", AppContext.amt("FontAlignmentRight"), null, null, false, Orientation.Vertical, TextAlignment.Right);

            FontSizeGroup.qge("Small", AppContext.amt("FontSizeSmall"), null, null, false, Orientation.Vertical, null);
            FontSizeGroup.qge("Medium", AppContext.amt("FontSizeMedium"), null, null, false, Orientation.Vertical, null);
            FontSizeGroup.qge("Large", AppContext.amt("FontSizeLarge"), null, null, false, Orientation.Vertical, null);

            ColorPicker.SetPalette(AppContext.aoi());
            ColorPicker.SetCustomColors(AppContext.akz().CustomColors.evy());

            // The report object is stored here, but widgets are only filled when LoadFromReport is
            // called.
            m_reportText = reportText;
        }


        public override string GetEditorTitle()
        {
            return StringTable.fsk(-891152891);
        }


        public override string GetEditorCategory()
        {
            return StringTable.fsk(-891151122);
        }


        public override ReportObject GetReportObject()
        {
            return m_reportText;
        }


        public override void LoadFromReport()
        {
            //  Fill widgets with report text properties...
            SetText(m_reportText.Text);
            SetFontSize(m_reportText.FontSize);
            SetAlignment(m_reportText.Alignment);
            SetColor(m_reportText.Color);
        }


        private void ApplyText()
        {
            // Skipped when the text is unchanged, so a focus loss right after an Apply adds no
            // second ejw call.
            if ((this.GetText() != m_reportText.Text))
            {
                ejw("Text", m_reportText.Text, this.GetText());
                // Re-evaluates the Apply button against m_reportText.Text after ejw has run.
                UpdateWidgets();
            }
        }


        private void UpdateWidgets()
        {
            // The button stays enabled only while the box's text differs from the report text.
            ApplyButton.IsEnabled = (this.GetText() != m_reportText.Text);
        }


        private void OnApplyTextClick(object sender, RoutedEventArgs e)
        {
            ApplyText();
        }


        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            ApplyText();
        }


        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateWidgets();
        }


        private void OnFontSizeSelChanged(object sender, EventArgs e)
        {
            // If LoadFromReport causes this event to fire, the widget already equals the report
            // value and nothing is applied.
            if ((this.GetFontSize() != m_reportText.FontSize))
            {
                ejw("FontSize", m_reportText.FontSize, this.GetFontSize());
            }
        }


        private void OnColorSelChanged(object sender, EventArgs e)
        {
            if ((this.GetColor() != m_reportText.Color))
            {
                ejw("Color", m_reportText.Color, this.GetColor());
            }
        }


        private void OnAlignmentSelChanged(object sender, EventArgs e)
        {
            if ((this.GetAlignment() != m_reportText.Alignment))
            {
                ejw("Alignment", m_reportText.Alignment, this.GetAlignment());
            }
        }


        public string GetText()
        {
            return ReportTextBox.Text;
        }


        public void SetText(string text)
        {
            ReportTextBox.Text = text;
        }


        public Morph.CSContracts.FontSize GetFontSize()
        {
            // The group value is cast directly to FontSize, so the group's values must match the
            // enum's numbers; SetFontSize casts the other way.
            return (Morph.CSContracts.FontSize)FontSizeGroup.qgo();
        }

        public void SetFontSize(Morph.CSContracts.FontSize fs)
        {
            FontSizeGroup.qgp((int)fs);
        }

        /// <summary>
        /// Returns the color selected in the color picker
        /// </summary>
        public Color GetColor()
        {
            return ColorPicker.GetSelectedColor();
        }

        /// <summary>
        /// Select the indicated color in the color picker
        /// </summary>
        public void SetColor(Color clr)
        {
            ColorPicker.SetSelectedColor(clr);
        }


        /// <summary>
        /// Returns the combo value selected in the alignment combo list
        /// </summary>
        public TextAlignment GetAlignment()
        {
            return (TextAlignment)AlignmentGroup.qgq();
        }


        /// <summary>
        /// Select the indicated combo entry
        /// </summary>
        public void SetAlignment(TextAlignment ta)
        {
            // Passes the TextAlignment value itself, the same kind of value registered with each
            // option in the constructor.
            AlignmentGroup.qgr(ta);
        }
    }
}
