/*
 * Selects whether a find matches imports from or exports to a target.
 */
using System.ComponentModel;

namespace Morph.CSContracts.FindActions
{
    public enum ImportsExportsMode
    {
        [Description("Imports from")]
        Imports = 0,

        [Description("Exports to")]
        Exports
    };
}
