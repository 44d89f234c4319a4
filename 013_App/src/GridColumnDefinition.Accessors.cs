using System.Windows;

/// <summary>
/// The setters of the fields the constructors set, and the getters the combo box columns read.
/// </summary>
internal sealed partial class GridColumnDefinition
{
    public void SetWidth(double value) => width = value;

    public void SetHeader(string value) => header = value;

    public void SetBindingPath(string value) => bindingPath = value;

    public void SetTextAlignment(TextAlignment value) => textAlignment = value;

    public double GetWidth() => width;

    public string GetBindingPath() => bindingPath;

    public TextAlignment GetTextAlignment() => textAlignment;
}
