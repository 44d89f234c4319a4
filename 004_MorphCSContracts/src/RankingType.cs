using System;
using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Type of order interruption or ranking used when ordering columns
    ///</summary>
    public enum RankingType
    {
        ///<summary>
        /// Dense (default) - The same rank is assigned to tied values, and the next value gets the following rank (e.g., 1, 2, 3, 3, 4, 5). No gaps in ranking numbers.
        ///</summary>
        [Description("Dense (default)")]
        Dense,

        ///<summary>
        /// Competition - Tied values get the same rank, but the next rank leaves gaps (e.g., 1, 2, 3, 3, 5, 6).
        ///</summary>
        [Description("Competition")]
        Competition
    }
}
