using System.ComponentModel;
using System.Linq;

namespace Morph.CSContracts
{
    ///<summary>
    /// Running total calculation mode
    ///</summary>
    public enum RunningTotalMode
    {
        ///<summary>
        /// Rank
        ///</summary>
        [Description("Rank")]
        Rank,
        ///<summary>
        /// Rank descending
        ///</summary>
        [Description("Rank descending")]
        RankDescending,
        ///<summary>
        /// Count
        ///</summary>
        [Description("Count")]
        Count,
        ///<summary>
        /// Cumulative sum
        ///</summary>
        [Description("Cumulative sum")]
        CumulativeSum,
        ///<summary>
        /// Cumulative % from total
        ///</summary>
        [Description("Cumulative % from total")]
        CumulativePercent
    }
}
