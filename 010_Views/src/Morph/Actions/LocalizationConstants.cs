namespace Morph.Actions;

/// <summary>
/// Texts and property names of the JSON array split editor and the delimited text split preview (each text is its name, the key the localizer looks it up by, as in AcSpecialRes;
/// the property name is that of the step's own property, under which a change is recorded and undone).
/// </summary>
internal static class LocalizationConstants
{
	/// <summary>Added to the editor's prevalidation text when the step's first input has not been calculated.</summary>
	public static string ExecutionIsRequiredMessage => nameof(ExecutionIsRequiredMessage);

	public static string ColumnIsNotSelectedMessage => nameof(ColumnIsNotSelectedMessage);

	/// <summary>{0}: the separator that is chosen both as the decimal and as the thousand separator.</summary>
	public static string SeparatorsAreTheSameMessageTemplate => nameof(SeparatorsAreTheSameMessageTemplate);

	public static string ColumnNamesToSplitInitoAreNotSpecifiedMessage => nameof(ColumnNamesToSplitInitoAreNotSpecifiedMessage);

	/// <summary>{0}: the message of the error that stopped the preview.</summary>
	public static string FailedToPreviewTemplate => nameof(FailedToPreviewTemplate);

	public static string ColumnNamePropertyName => nameof(CSContracts.Actions.SplitJsonArrayAction.ColumnName);
}
