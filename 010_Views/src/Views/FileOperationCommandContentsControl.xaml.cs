/*
 * Edits a text parameter whose value can be entered on one line or on several. ShowProperties
 * loads the value and the line mode, then lays out the text box for that mode. Apply writes both
 * back. HasChanges also reports a change when only the line mode differs. Text edits raise the
 * change event, while switching line mode only relayouts the box.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;

using Views;

namespace Morph.Parameters;

/// <summary>
/// Interaction logic for FileOperationCommandContentsControl.xaml
/// </summary>
internal sealed partial class TextParameterEditor : ParameterEditor2
{
    #region Properties

    public override string Value
    {
        get => ValueTextBox.Text;
        set => ValueTextBox.Text = value;
    }

    #endregion

    #region Constructors

    public TextParameterEditor()
    {
        InitializeComponent();
    }

    #endregion

    #region Overridden Methods

    public override void ShowProperties()
    {
        Value = GetTextParameter().Value;
        SetMultiLine(GetTextParameter().MultiLine);
        
        SetUiState();
    }

    public override void Apply()
    {
        GetTextParameter().Value = Value;
        GetTextParameter().MultiLine = IsMultiLine();
    }

    /// <summary>
    /// A base-detected change wins. Otherwise only a TextParameter whose MultiLine flag differs
    /// from the combo counts; any other parameter type gives false here.
    /// </summary>
    public override bool HasChanges(ParameterBase parameter)
    {
        if (base.HasChanges(parameter))
        {
            return true;
        }

        return parameter is TextParameter textParameter && IsMultiLine() != textParameter.MultiLine;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Index 1 of the line-mode combo means multi-line, and every other index means single line.
    /// </summary>
    public bool IsMultiLine()
    {
        return LineModeBox.SelectedIndex == 1;
    }

    public void SetMultiLine(bool multiLine)
    {
        LineModeBox.SelectedIndex = multiLine ? 1 : 0;
    }

    #endregion

    #region Event Handling Methods

    private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        OnChanged(e);
    }

    private void LineModeBox_SelectedItemChanged(object sender, StringEventArgs e)
    {
        SetUiState();
    }

    #endregion

    #region Private Methods

    private TextParameter GetTextParameter()
    {
        // Returns null if the edited parameter is not a TextParameter.
        return GetParameter() as TextParameter;
    }

    private void SetUiState()
    {
        // Multi-line mode lets the box accept Enter and Tab, wrap text and stretch vertically. A
        // NaN height lets the layout size it, and the vertical scroll bar appears only when
        // needed.
        if (IsMultiLine())
        {
            ValueTextBox.TextWrapping = TextWrapping.Wrap;
            ValueTextBox.AcceptsReturn = true;
            ValueTextBox.AcceptsTab = true;
            ValueTextBox.VerticalAlignment = VerticalAlignment.Stretch;
            ValueTextBox.Height = double.NaN;
            ValueTextBox.Style = (Style)FindResource(ResourceStrings.ResolveString(548532691));
            ValueTextBox.Padding = new Thickness(0);
            ValueTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            return;
        }

        // Single-line mode pins the box to the top at a fixed 24-unit height with 3 units of
        // vertical padding and no vertical scrolling.
        ValueTextBox.TextWrapping = TextWrapping.NoWrap;
        ValueTextBox.AcceptsReturn = false;
        ValueTextBox.AcceptsTab = false;
        ValueTextBox.Height = 24;
        ValueTextBox.Style = (Style)FindResource(ResourceStrings.ResolveString(548597207));
        ValueTextBox.VerticalAlignment = VerticalAlignment.Top;
        ValueTextBox.Padding = new Thickness(0, 3, 0, 3);
        ValueTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
    }

    #endregion
}
