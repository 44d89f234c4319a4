namespace Morph.CSContracts.Attributes;

/// <summary>
/// The editors a connector property is shown with where its .NET type does not decide it.
/// </summary>
public enum PropertyControlTypes
{
    Password
}

/// <summary>
/// The form a connector puts on its properties: the property's name (the XML name it is saved under), the text it
/// is shown with, and how it is shown.
/// </summary>
public partial class DisplayNameAttribute
{
    public DisplayNameAttribute(string name, string displayName, string description = null, bool hideInUi = false)
        : this(displayName)
    {
        Name = name;
        Description = description;
        HideInUi = hideInUi;
    }

    public DisplayNameAttribute(string name, PropertyControlTypes[] controlTypes, bool hideTypedText, string displayName)
        : this(displayName)
    {
        Name = name;
        ControlTypes = controlTypes;
        HideTypedText = hideTypedText;
    }

    public string Name { get; }

    public string Description { get; }

    public bool HideInUi { get; }

    public PropertyControlTypes[] ControlTypes { get; }

    public bool HideTypedText { get; }
}
