/*
 * What a repeat-while loop returns: nothing, or the first result that is not empty.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum WhileRepeatMode
    {
        [Description("Don't return result")]
        DontReturnResult = 0,
        [Description("Return the first not empty result")]
        ReturnFirstNotEmptyResult = 1
    }
}
