/*
 * Search condition row that shows only the condition's name as a label; GetFilterCondition returns
 * the condition as the is-filter type, or null if it is another kind.
 */
using Morph.CSContracts.FindActions;

internal sealed class FilterActionSearchCondition : SearchConditionRowBase
{
    public FilterActionSearchCondition(ActionSearchConditionBase condition) : base(condition)
    {
    }

    public ActionSearchConditionIsFilter GetFilterCondition()
    {
        return GetCondition() as ActionSearchConditionIsFilter;
    }

    protected override void BuildContent()
    {
        AddLabel(GetCondition().Name);
    }
}
