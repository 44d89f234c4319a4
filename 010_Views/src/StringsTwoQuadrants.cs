/// <summary>
/// The resource keys the report page undo entry (ReportPageAction2, its description) and the text property
/// editor (TextPropertyEditor2, its placeholder) localize by name: each key is its own name, as in
/// Morph.CSContracts.Strings.
/// </summary>
internal static class StringsTwoQuadrants
{
    public const string REPORT_LABEL = nameof(REPORT_LABEL);
    public const string MODULE_ERROR = nameof(MODULE_ERROR);
    public const string SELECT_A_PROPERTY_TO_DISPLAY = nameof(SELECT_A_PROPERTY_TO_DISPLAY);
}
