/*
 * Text box editor that loads the parameter's value in ShowProperties and writes it back only in
 * Apply; typing alone just raises the change event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

internal sealed class PropertyTextBox : ParameterEditor2
{
    private readonly TextBox m_textBoxCtrl;

    public PropertyTextBox()
    {
        TextChangedEventHandler textChangedEventHandler = OnTextChanged;
        m_textBoxCtrl = ControlFactory.CreateTextBox(null, null, 24.0, null, HorizontalAlignment.Stretch,
            VerticalAlignment.Center, textChangedEventHandler, false);
        base.Content = m_textBoxCtrl;
    }

    private void OnTextChanged(object sender, EventArgs e)
    {
        OnChanged(e);
    }

    public override void ShowProperties()
    {
        Value = GetParameter().Value;
    }

    public override void Apply()
    {
        GetParameter().Value = Value;
    }

    public override string? Value
    {
        get { return m_textBoxCtrl.Text; }
        // Null is shown as empty text, so reading Value back returns an empty string, not null.
        set { m_textBoxCtrl.Text = value ?? ""; }
    }
}
