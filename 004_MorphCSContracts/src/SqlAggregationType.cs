using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SQL aggregation type
    ///</summary>
    public enum SqlAggregationType
    {
        ///<summary>
        /// None
        ///</summary>
        [Description("None")]
        None,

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
        /// Count distinct
        ///</summary>
        [Description("Count distinct")]
        CountDistinct,

        ///<summary>
        /// Min
        ///</summary>
        [Description("Min")]
        Min,

        ///<summary>
        /// Max
        ///</summary>
        [Description("Max")]
        Max,

        /// <summary>
        /// Average
        /// </summary>
        [Description("Average")]
        Avg,
        // The cases the database readers and dialects use
        Any,
        GroupConcatenate,
        ListDistinct,
        ListDistinctMax
    }
}
