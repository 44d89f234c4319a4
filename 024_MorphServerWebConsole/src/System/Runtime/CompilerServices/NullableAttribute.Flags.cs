namespace System.Runtime.CompilerServices
{
    internal sealed partial class NullableAttribute
    {
        /// <summary>
        /// The nullability of each type position the attribute annotates (the field its constructors set).
        /// </summary>
        public readonly byte[] NullableFlags;
    }
}
