/// <summary>
/// One parameter's change, as the main windows record it for the confirmation dialogs (the table select dialog and
/// the module picker, which list it without a template): the parameter's name, its value before and its value after.
/// </summary>
internal sealed class ParameterChange
{
    public ParameterChange(string name, string oldValue, string newValue)
    {
        Name = name;
        OldValue = oldValue;
        NewValue = newValue;
    }

    public string Name { get; }

    public string OldValue { get; }

    public string NewValue { get; }

    /// <summary>
    /// The dialogs' lists show each change by its text.
    /// </summary>
    public override string ToString()
    {
        return Name + ": " + OldValue + " -> " + NewValue;
    }
}
