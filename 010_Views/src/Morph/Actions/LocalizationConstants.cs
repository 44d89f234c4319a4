namespace Morph.Actions;

/// <summary>
/// Texts and property names of the JSON array split editor (each text is read off its name, as in AcSpecialRes;
/// the property name is that of the step's own property, under which a change is recorded and undone).
/// </summary>
internal static class LocalizationConstants
{
	/// <summary>Added to the editor's prevalidation text when the step's first input has not been calculated.</summary>
	public static string ExecutionIsRequiredMessage => "Execution is required.";

	public static string ColumnNamePropertyName => nameof(CSContracts.Actions.SplitJsonArrayAction.ColumnName);
}
