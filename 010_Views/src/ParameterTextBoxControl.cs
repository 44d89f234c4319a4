/*
 * Parameter editor that shows and edits a parameter's value as path text in a PathTextBox placed
 * through the base layout. Text changes write the box's text into the bound parameter and raise
 * OnChanged. Binding a parameter loads its value into the box, and header, read-only and brush
 * changes are passed on to the box.
 */
using Morph.CSContracts.Parameters;
using Views;

internal sealed class ParameterTextBoxControl : ParameterEditorBase2
{
    private readonly PathTextBox _theDataSmithBox;

    public ParameterTextBoxControl()
        : base()
    {
        _theDataSmithBox = new PathTextBox() { Height = 24 };
        _theDataSmithBox.TextChanged += TheDataSmithBox_TextChanged;

        // Attach to common foundation
        BuildLayout(true, _theDataSmithBox);
    }

    /// <summary>
    /// Runs on every text change; with no parameter bound, only the change notification is raised.
    /// </summary>
    private void TheDataSmithBox_TextChanged(object sender, System.EventArgs e)
    {
        if (Parameter != null) 
        {
            Parameter.Value = Value;
        }

        OnChanged(e);
    }

    public override ParameterBase Parameter 
    { 
        get => base.Parameter;
        set
        {
            base.Parameter = value;
            if (Parameter != null)
            {
                // Update value from parameter
                Value = Parameter.Value;
            }
        }
    }

    public override void OnHeaderChanged(string value)
    {
        _theDataSmithBox.SetDocumentPath(value);
    }

    public override string Value
    {
        get => _theDataSmithBox.GetPathText();
        set => _theDataSmithBox.SetPathText(value);
    }

    public override bool IsReadOnly
    {
        get => _theDataSmithBox.GetReadOnly();
        set => _theDataSmithBox.SetReadOnly(value);
    }

    public override void OnBrushChanged(System.Windows.Media.Brush value)
    {
        _theDataSmithBox.SetBackgroundBrush(value);
    }
}
