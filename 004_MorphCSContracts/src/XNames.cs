namespace Morph.CSContracts
{
    /// <summary>
    /// Element names of the collections saved as lists of values.
    /// </summary>
    internal static class XNames
    {
        /// <summary>
        /// The element each member of an EnumCollection is saved in.
        /// </summary>
        public const string Enumerator = "Enumerator";
    }
}
