/*
 * Edits a TextParameter. ShowProperties copies the parameter's Value and MultiLine flag into the
 * text box and the line-mode selector, and Apply writes both back. Changing the line mode restyles
 * the text box between single-line and multi-line layouts. HasChanges adds the multi-line flag to
 * the base comparison.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Parameters;
using System.Windows;
using System.Windows.Controls;

namespace ActionViews
{
    /// <summary>
    /// Control that is used to display the various properties of a text parameter
    /// </summary>
    internal sealed partial class TextParameterEditor : ParameterEditorBase
    {
        public TextParameterEditor()
        {
            InitializeComponent();
        }

        private TextParameter GetTextParameter()
        {
            // Yields null when the parameter is not a TextParameter, so the callers below would
            // then fail when they read it.
            return GetParameter() as TextParameter;
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RaiseChanged(e);
        }

        private void ComplexTextComboBox_Changed(object sender, StringEventArgs e)
        {
            SetTextBoxMultiline();
        }

        /// <summary>
        /// In multi-line mode a NaN height lets the box stretch and scroll vertically. Single-line
        /// mode fixes the height at 24 and aligns the box to the top.
        /// </summary>
        private void SetTextBoxMultiline()
        {
            if (IsMultiLine())
            {
                valueTextBox.TextWrapping = TextWrapping.Wrap;
                valueTextBox.AcceptsReturn = true;
                valueTextBox.AcceptsTab = true;
                valueTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                valueTextBox.Height = double.NaN;
                // FindResource throws if the style key cannot be found in the resource lookup.
                valueTextBox.Style = (Style)FindResource("TextParameterMultiLine");
                valueTextBox.Padding = new Thickness(0);
                valueTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                valueTextBox.TextWrapping = TextWrapping.NoWrap;
                valueTextBox.AcceptsReturn = false;
                valueTextBox.AcceptsTab = false;
                valueTextBox.Height = 24;
                valueTextBox.Style = (Style)FindResource("TextParameter");
                valueTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                valueTextBox.Padding = new Thickness(0, 3, 0, 3);
                valueTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }

        public override void ShowProperties()
        {
            Value = GetTextParameter().Value;
            SetMultiLine(GetTextParameter().MultiLine);

            // Restyles after SetMultiLine so the text box matches the loaded flag even if the
            // selector raised no change.
            SetTextBoxMultiline();
        }

        public override void Apply()
        {
            GetTextParameter().Value = Value;
            GetTextParameter().MultiLine = IsMultiLine();
        }

        public override string? Value
        {
            get { return valueTextBox.Text; }
            set { valueTextBox.Text = value; }
        }

        public bool IsMultiLine()
        {
            // Selector index 1 means multi-line and index 0 means single-line; SetMultiLine uses
            // the same mapping.
            return lineModeSelector.SelectedIndex == 1;
        }

        public void SetMultiLine(bool isMultiline)
        {
            lineModeSelector.SelectedIndex = isMultiline ? 1 : 0;
        }

        public override bool HasChanges(ParameterBase oldParameter)
        {
            if (base.HasChanges(oldParameter))
            {
                return true;
            }
            else
            {
                // When the old parameter is not a TextParameter, only the base comparison counts.
                var param = oldParameter as TextParameter;
                return param != null
                    ? IsMultiLine() != param.MultiLine
                    : false;
            }
        }
    }
}
