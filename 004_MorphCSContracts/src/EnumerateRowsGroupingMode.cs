using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// How are the source rows enumerated when calling the Target according to the ManyTimes option
    /// </summary>
    public enum EnumerateRowsGroupingMode
    {
        /// <summary>
        /// The Description text is the label shown for each mode.
        /// </summary>
        [Description("No grouping")]
        NoGrouping,

        [Description("Enumerate in groups")]
        EnumerateInGroups
    }
}
