namespace Morph.CSContracts
{
    /// <summary>
    /// How the part of a path was given (PathDefinition, PathInfo). PathDefinition converts a
    /// TypifiedPathType by a plain cast, so the members stand in TypifiedPathType's order.
    /// </summary>
    public enum PathDefinitionType
    {
        /// <summary>
        /// A path entered as it is.
        /// </summary>
        Path,
        /// <summary>
        /// The value of a parameter.
        /// </summary>
        Parameter,
        /// <summary>
        /// The first value of a column.
        /// </summary>
        FirstValue
    }
}
