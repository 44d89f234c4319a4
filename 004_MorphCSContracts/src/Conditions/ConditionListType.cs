/*
 * Names the three kinds of condition value list: List, Manual and Parameter.
 */
namespace Morph.CSContracts.Conditions
{
    public enum ConditionListType
    {
        List = 0,
        Manual,
        Parameter
    }
}
