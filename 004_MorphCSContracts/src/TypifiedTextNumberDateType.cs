using System;

namespace Morph.CSContracts
{
    ///<summary>
    /// TextNumberDateValue type
    ///</summary>
    public enum TypifiedTextNumberDateType
    {
        ///<summary>
        /// Text type
        ///</summary>
        Text,
        ///<summary>
        /// Number type
        ///</summary>
        Number,
        ///<summary>
        /// DateTime type
        ///</summary>
        Date,
        ///<summary>
        /// Parameter containing a text, number or datetime
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue,
        // The names the typified value editor (010 Views.TypifiedValueEditor) gives a parameter and a column value
        ParameterName = Parameter,
        Column = FirstValue
    }
}
