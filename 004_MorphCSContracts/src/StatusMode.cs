using System;

namespace Morph.CSContracts
{
    ///<summary>
    /// Action status type
    ///</summary>
    public enum StatusMode
    {
        ///<summary>
        /// Text
        ///</summary>
        Text = 0,

        ///<summary>
        /// Expression
        ///</summary>
        Expression = 1,

        ///<summary>
        /// Cell value
        ///</summary>
        CellValue = 2
    }
}
