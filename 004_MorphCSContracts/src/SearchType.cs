using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Search operation type
    ///</summary>
    public enum SearchType
    {
        ///<summary>
        /// Contains
        ///</summary>
        [Description("Contains")]
        Contains,
        ///<summary>
        /// Starts with
        ///</summary>
        [Description("Starts with")]
        StartsWith,
        ///<summary>
        /// Ends with
        ///</summary>
        [Description("Ends with")]
        EndsWith,
        ///<summary>
        /// Regular expression
        ///</summary>
        [Description("Regular expression")]
        RegularExpression
    }
}
