using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Aggregate function of a pivot or of a cross table metric.
    ///</summary>
    public enum PivotAggregation
    {
        [Description("Sum")]
        Sum,

        [Description("Count")]
        Count,

        [Description("Count distinct")]
        CountDistinct,

        [Description("Min")]
        Min,

        [Description("Max")]
        Max,

        [Description("Any")]
        Any,

        [Description("Avg")]
        Avg
    }
}
