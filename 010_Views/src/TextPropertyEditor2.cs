using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Localization;
using System;
using Views;

/// <summary>
/// Editor for a text parameter.
/// </summary>
internal sealed class TextPropertyEditor2 : ParameterEditor2
{
    /// <summary>
    /// The text box
    /// </summary>
    private readonly FilePathTextBox textBox;

    /// <summary>
    /// Initializes a new instance of the <see cref="TextPropertyEditor2" /> class.
    /// </summary>
    public TextPropertyEditor2(bool labeled = true)
        : base()
    {
        this.VerticalContentAlignment = VerticalAlignment.Top;
        
        this.textBox = new FilePathTextBox
        {
            Height = 24
        };

        // Existence is not checked, so any text is accepted, including text that is not a path.
        this.textBox.SetCheckExists(false);

        this.textBox.TextChanged += this.TextBox_TextChanged;
        // A labeled editor puts the text box inside a labeled row; otherwise the text box is the
        // whole content.
        this.Content = labeled ? CreateLabeledRow(this.textBox) : this.textBox;
    }

    /// <summary>
    /// Handles the TextChanged event of the TextBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void TextBox_TextChanged(object sender, EventArgs e)
    {
        // Every keystroke is passed on as a change of the editor, before Apply writes anything to
        // the parameter.
        this.OnChanged(e);
    }

    /// <summary>
    /// Passes the parameter name on to the text box.
    /// </summary>
    /// <param name="name">The parameter name.</param>
    public override void OnParameterNameChanged(string name)
    {
        this.textBox.SetReferencePath(name);
    }

    /// <summary>
    /// Method is used to Display the Property for selecting the different fields displayed.
    /// </summary>
    public override void ShowProperties()
    {
        this.Value = this.GetParameter().Value;
    }

    /// <summary>
    /// Writes the value back to the parameter.
    /// </summary>
    public override void Apply()
    {
        this.GetParameter().Value = this.Value;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public override string Value
    {
        get
        {
            // The value is read trimmed, so Apply stores it without leading or trailing
            // whitespace.
            return this.textBox.GetTrimmedText();
        }

        set
        {
            this.textBox.SetPathText(value);
        }
    }
}
