/*
 * A parameter editor built around a path text box. Value and IsReadOnly go through the box's
 * path-text and read-only accessors. Assigning Parameter copies its value into the box but, unlike
 * MultilineTextEditor, does not touch any additional data.
 */
using App.Controls;
using Morph.CSContracts.Parameters;

internal sealed partial class TextInputEditor
    : ParameterEditorBase2
{
    private readonly PathTextBox2 _pathTextBox;

    public TextInputEditor()
    {
        var pathTextBox = new PathTextBox2 { Height = 24 };
        // The default extension comes from the localized text for this key.
        pathTextBox.SetDefaultExtension(Localize("TextInputEditor_DefaultExtension"));
        // Existence checking is turned off, so the box accepts paths that do not exist yet.
        pathTextBox.SetCheckExists(false);
        _pathTextBox = pathTextBox;
        _pathTextBox.TextChanged += PathTextBox_TextChanged;
        BuildLayout(true, _pathTextBox);
    }

    public override ParameterBase Parameter
    {
        get => base.Parameter;
        set
        {
            base.Parameter = value;
            if (base.Parameter != null)
            {
                // A null parameter leaves the current path text as it is.
                Value = base.Parameter.Value;
            }
        }
    }

    public override string Value
    {
        get => _pathTextBox.GetPathText();
        set => _pathTextBox.SetPathText(value);
    }

    public override bool IsReadOnly
    {
        get => _pathTextBox.GetReadOnly();
        set => _pathTextBox.SetReadOnly(value);
    }
}
