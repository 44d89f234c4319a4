/*
 * How empty values are treated in a database update: written as NULLs, or ignored so that only
 * non-empty values update columns.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum UpdateDbEmptyValueHandlingOption
    {
        [Description("Empty values are written as NULLs")]
        WriteNulls = 0,
        [Description("Update with non-empty values only, ignore empty ones")]
        UpdateNonEmpty = 1
    }
}
