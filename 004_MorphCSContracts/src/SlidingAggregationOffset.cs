using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// Sliding aggregation offset
    /// </summary>
    public enum SlidingAggregationOffset
    {
        /// <summary>
        /// Start
        /// </summary>
        [Description("Window start")]
        WindowStart,
        /// <summary>
        /// End
        /// </summary>
        [Description("Window end")]
        WindowEnd
    }
}
