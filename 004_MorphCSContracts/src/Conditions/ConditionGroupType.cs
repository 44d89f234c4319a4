/*
 * Selects whether grouped conditions are joined with AND or OR, each with its display label.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Conditions
{
    public enum ConditionGroupType
    {
        [Description("AND")]
        And = 0,
        [Description("OR")]
        Or
    }
}
