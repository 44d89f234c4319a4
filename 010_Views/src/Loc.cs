/// <summary>
/// The texts the condition editors show under the names they read them by (the placeholder of an And
/// or Or drop zone and its tooltip, the labels of the compare editor).
/// </summary>
internal static class Loc
{
    public const string _AddNonGroupingConditions = "Add non-grouping conditions";
    public const string _AddGroupingConditions = "Add grouping conditions";
    public const string _DropConditionHere = "Drop condition here";
    public const string _Inclusive = "Inclusive";
    public const string _ReferenceData = "Reference data";
}
