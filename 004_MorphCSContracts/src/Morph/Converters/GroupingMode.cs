/*
 * Controls how superordinate taxa are output: only where they exist for each input taxon, as a
 * single taxon per layer, or not at all.
 */
using System.ComponentModel;

namespace Morph.Converters
{
    public enum GroupingMode
    {
        [Description("within each input taxon, superordinate taxa are output if they exist")] // AUX 5.6.1+
        OutputSuperordinateGroupsIfTheyExist = 0,

        [Description("single output taxon in each layer")] // TADS 5+
        SingleOutputGroupInEachLayer = 1,

        [Description("do not output superordinate taxa (equivalent of \"No grouping\" up to TADS 4.x)")] // AUX 5.6.1+
        DoNotOutputSuperordinateGroups = 2
    }
}
