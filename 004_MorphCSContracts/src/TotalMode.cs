using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Total mode
    ///</summary>
    public enum TotalMode
    {
        ///<summary>
        /// Sum
        ///</summary>
        [Description("Sum")]
        Sum,

        ///<summary>
        /// Count
        ///</summary>
        [Description("Count")]
        Count,

        ///<summary>
        /// Average
        ///</summary>
        [Description("Average")]
        Average,

        ///<summary>
        /// Min
        ///</summary>
        [Description("Min")]
        Min,

        ///<summary>
        /// Max
        ///</summary>
        [Description("Max")]
        Max
    }
}
