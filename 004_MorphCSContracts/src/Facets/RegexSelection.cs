/*
 * Picks which cells a regex facet selects: all, matched, not matched, not text or none, each with
 * a display label.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Facets
{
    public enum RegexSelection
    {
        [Description("All")]
        All = 0,

        [Description("Matched")]
        Matched,

        [Description("Not matched")]
        NotMatched,

        [Description("Not text")]
        NotText,

        [Description("None")]
        None
    }
}
