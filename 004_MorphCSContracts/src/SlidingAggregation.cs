using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Sliding aggregation function
    ///</summary>
    public enum SlidingAggregation
    {
        ///<summary>
        /// average
        ///</summary>
        [Description("Average")]
        Average,

        ///<summary>
        /// sum
        ///</summary>
        [Description("Sum")]
        Sum,

        ///<summary>
        /// min
        ///</summary>
        [Description("Min")]
        Min,

        ///<summary>
        /// max
        ///</summary>
        [Description("Max")]
        Max,

        ///<summary>
        /// Count Distinct
        ///</summary>
        [Description("Count Distinct")]
        CountDistinct
    }
}
