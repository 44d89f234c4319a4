namespace Morph.CSContracts
{
    ///<summary>
    /// TextDateValue type
    ///</summary>
    public enum TypifiedTextDateType
    {
        ///<summary>
        /// Text
        ///</summary>
        Text,
        ///<summary>
        /// Date
        ///</summary>
        Date,
        ///<summary>
        /// Parameter containing a text or datetime
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue,
        // The name the typified text/date editor (010 Views.TypifiedTextDateEditor) gives a value of a column
        ColumnName = FirstValue
    }
}
