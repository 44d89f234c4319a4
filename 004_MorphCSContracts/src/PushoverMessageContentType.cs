using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Content type
    ///</summary>
    public enum PushoverMessageContentType
    {
        ///<summary>
        /// First row
        ///</summary>
        [Description("The first row")]
        FirstRow,
        ///<summary>
        /// Parameterized text
        ///</summary>
        [Description("Parameterized text")]
        ParameterizedText
    }
}
