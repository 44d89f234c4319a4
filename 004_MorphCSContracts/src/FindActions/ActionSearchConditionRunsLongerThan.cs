namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions whose last run took longer than Period seconds.
    /// </summary>
    public class ActionSearchConditionRunsLongerThan : ActionSearchConditionBase
    {
        public int Period { get; set; }
    }
}
