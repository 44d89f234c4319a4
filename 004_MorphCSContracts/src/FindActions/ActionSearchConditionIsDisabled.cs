namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds disabled actions.
    /// </summary>
    public class ActionSearchConditionIsDisabled : ActionSearchConditionBase
    {
        public IsDisabledMode Mode { get; set; }
    }
}
