/*
 * Parameter editor made of a text box with an action button that opens a file picker. Each text
 * edit copies the trimmed text into the bound parameter's value and raises the change event.
 * Assigning Parameter copies its value into the box. Lookup failures are shown in an error dialog
 * and give null.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using Morph.CSContracts.Parameters;
using Views;

internal sealed class LookupTextBoxParameter : ParameterEditorBase2
{
    private readonly ActionTextBox m_folderNameCtrl;

    public LookupTextBoxParameter()
    {
        m_folderNameCtrl = new ActionTextBox() { Height = 24 };
        // The button gets a resolved image and label and runs LookupAsync; the null-forgiving
        // operator lets the method's nullable result fit the delegate type.
        m_folderNameCtrl.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)),
            ResourceStrings.ResolveString(548615025), new Func<string, Task<string>>(LookupAsync!));
        m_folderNameCtrl.TextChanged += OnTextChanged;
        BuildLayout(true, m_folderNameCtrl);
    }

    private void OnTextChanged(object? sender, EventArgs e)
    {
        if (Parameter != null)
        {
                // Value trims the text, so the parameter never receives leading or trailing
                // spaces.
                Parameter.Value = Value;
        }
        OnChanged(e);
    }

    public override ParameterBase? Parameter
    {
        get => base.Parameter;
        set
        {
            base.Parameter = value;
            if (Parameter != null)
            {
                Value = Parameter.Value;
            }
        }
    }

    public override string? Value
    {
        get => m_folderNameCtrl.Text.Trim();
        set => m_folderNameCtrl.SetText(value);
    }

    public override bool IsReadOnly
    {
        get { return m_folderNameCtrl.IsReadOnly; }
        set { m_folderNameCtrl.IsReadOnly = value; }
    }

    public override void OnBrushChanged(Brush brush)
    {
        m_folderNameCtrl.SetBackground(brush);
    }

    private async Task<string?> LookupAsync(string query)
    {
        try
        {
            return await FileBrowserHelper2.PickAnyFileAsync(query, m_folderNameCtrl);
        }
        catch (Exception ex)
        {
            // The exception's message is shown in an error dialog owned by this editor, and the
            // lookup then yields null.
            MessageDialogs.ShowError(ex.Message, this);
            return null;
        }
    }
}
