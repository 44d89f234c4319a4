namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions that use the parameter ParameterName.
    /// </summary>
    public class ActionSearchConditionUsesParameter : ActionSearchConditionBase
    {
        public string ParameterName { get; set; } = string.Empty;
    }
}
