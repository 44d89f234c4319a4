/*
 * Chooses the result assumed for a parameter condition whose parameter supplies no values: false
 * (the default, 0) or true.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Conditions
{
    public enum ConditionInParameterWithNoValuesOption
    {
        [Description("Assume the condition is FALSE")]
        ConditionIsFalse = 0,
        [Description("Assume the condition is TRUE")]
        ConditionIsTrue
    }
}
