using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// Text type
    ///</summary>
    public enum TypifiedTextType
    {
        ///<summary>
        /// List
        ///</summary>
        List,
        ///<summary>
        /// Text
        ///</summary>
        Text,
        ///<summary>
        /// Parameter containing a text
        ///</summary>
        Parameter,
        ///<summary>
        /// First value of a named value
        ///</summary>
        FirstValue
    }
}
