/*
 * Selects whether a find matches items created, modified, or either; the default (0) is either.
 */
using System.ComponentModel;

namespace Morph.CSContracts.FindActions
{
    public enum CreatedModifiedMode
    {
        [Description("Created or modified")]
        CreatedOrModified = 0,

        [Description("Created")]
        Created,

        [Description("Modified")]
        Modified
    }
}
