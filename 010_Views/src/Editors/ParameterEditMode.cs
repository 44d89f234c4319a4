namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Modes for editing; Normal is the default value zero.
    /// </summary>
    public enum ParameterEditMode
    {
        Normal,
        ParametersOnly,
        EditParameters
    }
}
