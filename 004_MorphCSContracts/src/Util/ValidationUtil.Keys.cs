namespace Morph.CSContracts.Util;

public static partial class ValidationUtil
{
    /// <summary>
    /// Put before the property name of a property that takes a parameter's name, when no name was given.
    /// </summary>
    private const string InvalidValueKey = "parameter of ";
}
