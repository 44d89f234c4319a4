namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions by their note: one that contains Text (ConditionType Contains, any letter case) or any note at all (Exists).
    /// </summary>
    public class ActionSearchConditionAnnotationContains : ActionSearchConditionBase
    {
        public AnnotationConditionType ConditionType { get; set; }

        public string Text { get; set; } = string.Empty;
    }
}
