/// <summary>
/// The workflow's named texts, read by name (the filter panel of Views.FilterPanel): the subject of the error shown when
/// the filter expression is left empty (ExpressionTextBox.ValidateNotEmpty follows it with "is" and the not-set text).
/// The resource set holds no entry for it; the text is read off its name.
/// </summary>
internal static class IntegratedWorkflow_Strings
{
    public static string Status_FilterError_NoInput => "The filter";
}
