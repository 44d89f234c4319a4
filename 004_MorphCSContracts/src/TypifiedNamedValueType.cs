namespace Morph.CSContracts
{
    ///<summary>
    /// NamedValue type
    ///</summary>
    public enum TypifiedNamedValueType
    {
        ///<summary>
        /// Static name
        ///</summary>
        Text,
        ///<summary>
        /// Parameter containing a name
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue,
        // The names the typified value editor (010 Views.TypifiedValueEditor2) gives the same three kinds:
        // a fixed value, a project parameter, a value of a result column.
        FixedValue = Text,
        ProjectParameter = Parameter,
        ResultColumn = FirstValue
    }
}
