/// <summary>
/// The resource keys the report page undo entry (ReportPageDeleteAction, its description) localizes by name: each key
/// is its own name, as in Morph.CSContracts.Strings.
/// </summary>
internal static class StringsTwoQuadrants
{
    public const string REPORT_LABEL = nameof(REPORT_LABEL);
    public const string MODULE_ERROR = nameof(MODULE_ERROR);
}
