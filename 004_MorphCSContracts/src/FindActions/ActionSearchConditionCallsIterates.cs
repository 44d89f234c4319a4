namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions that call or iterate (Mode) a module or a project (Type).
    /// </summary>
    public class ActionSearchConditionCallsIterates : ActionSearchConditionBase
    {
        public CallsIteratesMode Mode { get; set; }

        public CallsIteratesType Type { get; set; }
    }
}
