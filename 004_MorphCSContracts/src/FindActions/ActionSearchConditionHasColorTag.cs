namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions marked with the colour tag ColorTag.
    /// </summary>
    public class ActionSearchConditionHasColorTag : ActionSearchConditionBase
    {
        public ColorTag ColorTag { get; set; }
    }
}
