namespace Morph.CSContracts
{
    public partial class TypifiedText
    {
        /// <summary>
        /// True when Value names a column (Type List: picked from the input's columns).
        /// </summary>
        public bool IsColumnName => Type == TypifiedTextType.List;

        /// <summary>
        /// True when Value names a parameter.
        /// </summary>
        public bool IsParameter => Type == TypifiedTextType.Parameter;

        /// <summary>
        /// Empties the value in place (the type stays), as the e-mail move editor does for a folder the inbox replaces.
        /// </summary>
        public void Clear() => Value = string.Empty;
    }
}
