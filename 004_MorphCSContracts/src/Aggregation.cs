using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Aggregate function of an aggregated column, a chart category sort column or a total.
    /// None aggregates nothing.
    ///</summary>
    public enum Aggregation
    {
        [Description("None")]
        None,

        [Description("Sum")]
        Sum,

        [Description("Count")]
        Count,

        [Description("Count distinct")]
        CountDistinct,

        [Description("Average")]
        Average,

        [Description("Min")]
        Min,

        [Description("Max")]
        Max,

        [Description("Any")]
        Any,

        [Description("Concatenate")]
        Concatenate
    }
}
