/// <summary>
/// The desktop's named texts read by name (a resource set the tree does not hold): the undo entry of an analysis
/// reorder (AnalysisObjectsReorderAction), the text parameter editor, the condition editors, the connection tester, the
/// catalog parameter properties and the file association dialog. Each text is the one its name spells; a text
/// that its caller joins to a name directly ends in the space that parts them.
/// </summary>
internal static class Loc
{
    public static string _Table => "Table ";

    public static string _OK => "OK";

    public static string _ParameterProperties => "Parameter properties";

    public static string _Testing => "Testing...";

    public static string _ConnectionSucceded => "Connection succeeded";

    public static string _VerifyTelvoTrabase => "Verify TelvoTrabase";

    public static string _ReferenceData => "Reference data";

    public static string _Inclusive => "Inclusive";

    public static string _DropConditionHere => "Drop condition here";

    public static string _AddGroupingConditions => "Add grouping conditions";

    public static string _AddNonGroupingConditions => "Add non-grouping conditions";

    public static string O_VALUE_NAME => "Value name";

    public static string CANCEL => "Cancel";

    public static string MENU_ITEM_LABEL => "Menu item label";

    public static string CUSTOM_COMMAND_LINE_ARGUMENTS => "Custom command line arguments";
}
