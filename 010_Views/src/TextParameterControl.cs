/*
 * Edits a parameter's value as text. Typing copies the trimmed text into the parameter and raises
 * OnChanged, and setting Parameter copies its value into the box. The box's action button opens a
 * directory picker, and any error it raises is shown in a dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using Morph.CSContracts.Parameters;
using Views;

/// <summary>
/// A parameter control with a text box and a button to pick a directory.
/// </summary>
internal sealed class TextParameterControl : ParameterEditorBase2 {
    private readonly ActionTextBox _textBox;

    public TextParameterControl() {
        _textBox = new ActionTextBox { Height = 24 };
        _textBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), BrowseDirectory);
        _textBox.TextChanged += OnTextChanged;
        BuildLayout(true, _textBox);
    }

    private void OnTextChanged(object sender, EventArgs e) {
        if (Parameter is not null) {
            // Value trims the box text, so surrounding spaces never reach the parameter.
            Parameter.Value = Value;
        }
        OnChanged(e);
    }

    public override ParameterBase Parameter {
        get => base.Parameter;
        set {
            base.Parameter = value;
            // Setting Parameter to null leaves the current text in the box.
            if (base.Parameter is not null) {
                Value = base.Parameter.Value;
            }
        }
    }

    public override string Value {
        get => _textBox.Text.Trim();
        set => _textBox.SetText(value);
    }

    public override bool IsReadOnly {
        get => _textBox.IsReadOnly;
        set => _textBox.IsReadOnly = value;
    }

    public override void OnBrushChanged(Brush brush) {
        _textBox.SetBackground(brush);
    }

    private async Task<string> BrowseDirectory(string path) {
        try {
            return await FileBrowserHelper2.PickDirectoryAsync(path, _textBox, true);
        } catch (Exception ex) {
            MessageDialogs.ShowError(ex.Message, this);
            return null;
        }
    }
}
