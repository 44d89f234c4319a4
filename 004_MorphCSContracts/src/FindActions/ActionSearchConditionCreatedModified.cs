namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions created or modified in this session, as Mode says.
    /// </summary>
    public class ActionSearchConditionCreatedModified : ActionSearchConditionBase
    {
        public ActionSearchConditionCreatedModified()
        {
        }

        public ActionSearchConditionCreatedModified(CreatedModifiedMode mode)
        {
            this.Mode = mode;
        }

        public CreatedModifiedMode Mode { get; set; }
    }
}
