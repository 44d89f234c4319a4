namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds filter actions.
    /// </summary>
    public class ActionSearchConditionIsFilter : ActionSearchConditionBase
    {
    }
}
