using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Series aggreagate function
    ///</summary>
    public enum SeriesAggregation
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
        /// Count distinct
        ///</summary>
        [Description("Count distinct")]
        CountDistinct,

        ///<summary>
        /// Average
        ///</summary>
        [Description("Avg")]
        Avg
    }
}
