/*
 * What a repeat-until loop returns: nothing, the last result that is not empty, or all results
 * appended together.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum UntilRepeatMode
    {
        [Description("Don't return result")]
        DontReturnResult = 0,
        [Description("Return the last not empty result")]
        ReturnLastNotEmptyResult = 1,
        [Description("Append and return all results")]
        AppendAndReturnAllResults = 2
    }
}
