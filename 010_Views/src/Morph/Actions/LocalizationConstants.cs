namespace Morph.Actions;

/// <summary>
/// Texts and property names of the JSON array split editor and the delimited text split preview (each text is read off its name, as in AcSpecialRes;
/// the property name is that of the step's own property, under which a change is recorded and undone).
/// </summary>
internal static class LocalizationConstants
{
	/// <summary>Added to the editor's prevalidation text when the step's first input has not been calculated.</summary>
	public static string ExecutionIsRequiredMessage => "Execution is required.";

	public static string ColumnIsNotSelectedMessage => "Column is not selected.";

	/// <summary>{0}: the separator that is chosen both as the decimal and as the thousand separator.</summary>
	public static string SeparatorsAreTheSameMessageTemplate => "Separators are the same ('{0}').";

	public static string ColumnNamesToSplitInitoAreNotSpecifiedMessage => "Column names to split into are not specified.";

	/// <summary>{0}: the message of the error that stopped the preview.</summary>
	public static string FailedToPreviewTemplate => "Failed to preview: {0}";

	public static string ColumnNamePropertyName => nameof(CSContracts.Actions.SplitJsonArrayAction.ColumnName);
}
