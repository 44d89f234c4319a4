namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions of the action class named TypeName.
    /// </summary>
    public class ActionSearchConditionIsOfType : ActionSearchConditionBase
    {
        public ActionSearchConditionIsOfType()
        {
        }

        public ActionSearchConditionIsOfType(string typeName)
        {
            this.TypeName = typeName;
        }

        public string TypeName { get; set; } = string.Empty;
    }
}
