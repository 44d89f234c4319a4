using System;

namespace Morph.CSContracts
{
    ///<summary>
    /// Typified text, number or date value type
    ///</summary>
    public enum TypifiedTextNumberDateValueType
    {
        ///<summary>
        /// String
        ///</summary>
        Text,

        /// <summary>
        /// Number
        /// </summary>
        Number,

        /// <summary>
        /// DateTime
        /// </summary>
        DateTime,

        /// <summary>
        /// Other
        /// </summary>
        Other
    }
}
